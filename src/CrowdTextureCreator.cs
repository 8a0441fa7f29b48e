/*
 * Produces a crowd texture tinted with a team colour by rendering the crowd renderer through a
 * dedicated camera into a RenderTexture. The result is built on first read and cached until the
 * colour changes or the texture loses its contents.
 */
using UnityEngine;

public class CrowdTextureCreator : MonoBehaviour
{
    public Camera RenderCamera;
    public Renderer CrowdRenderer;
    private RenderTexture crowdTexture;
    private Color crowdColor;

    public Color CrowdColor
    {
        get { return crowdColor; }
        set
        {
            crowdColor = value;
            // Dropping the cache makes the next Texture read render again with the new colour.
            crowdTexture = null;
        }
    }

    public RenderTexture Texture
    {
        get 
        {
            // IsCreated is false when the GPU texture has been lost, so that case also rerenders.
            if (crowdTexture == null || !crowdTexture.IsCreated())
            {
                MaterialPropertyBlock properties = new MaterialPropertyBlock();
                properties.SetColor("_TeamColor", crowdColor);
                CrowdRenderer.SetPropertyBlock(properties);
                Texture2D baseTexture = (Texture2D)CrowdRenderer.sharedMaterial.mainTexture;
                // Matches the base texture size, with no depth buffer.
                crowdTexture = new RenderTexture(baseTexture.width, baseTexture.height, 0);
                crowdTexture.wrapMode = TextureWrapMode.Repeat;
                crowdTexture.useMipMap = true;
                // The camera renders once into the texture and is then detached, so later renders
                // do not overwrite it.
                RenderCamera.targetTexture = crowdTexture;
                RenderCamera.aspect = 1f;
                RenderCamera.Render();
                RenderCamera.targetTexture = null;
            }
            return crowdTexture; 
        }
    }
}
