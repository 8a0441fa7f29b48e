/*
 * Copies jersey, helmet and goalie pad textures from the assigned resource objects onto the
 * materials of the listed renderers.
 */
using UnityEngine;

public class PlayerUniformLoader : MonoBehaviour
{
    public RendererMaterial[] Renderers;
    public RendererMaterial[] HelmetRenderers;
    public RendererMaterial[] PadsRenderers;

    public UniformResourceScript UniformResources { get; set; }
    public GoalieResourceScript GoalieResources { get; set; }

    public Texture UniformTexture
    {
        get { return mainTexture; }
        protected set { mainTexture = value; }
    }

    private Texture mainTexture;

    public virtual void LoadUniform()
    {
        //Jersey
        Texture tex = UniformTexture;
        // A texture set through the protected setter takes precedence over the resource jersey;
        // the helmet always comes from UniformResources.
        if(tex == null) tex = UniformResources.UniformTexture;

        foreach(var r in Renderers)
        {
            r.Material.mainTexture = tex;
        }

        //Helmet
        tex = UniformResources.HelmetTexture;
        foreach(var r in HelmetRenderers)
        {
            r.Material.mainTexture = tex;
        }

        //Goalie Equipment
        if(GoalieResources != null)
        {
            // Pads are textured only when GoalieResources is set; otherwise PadsRenderers keep
            // their current textures.
            tex = GoalieResources.GoaliePadsTexture;
            foreach(var r in PadsRenderers)
            {
                r.Material.mainTexture = tex;
            }
        }
    }
}
