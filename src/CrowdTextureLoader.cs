/*
 * On start, builds two crowd textures with one temporary creator. The home team colour goes to
 * HomeMaterials and the away team colour to AwayMaterial, with alpha scaled by ColorFade. The
 * creator is then removed.
 */
using UnityEngine;

public class CrowdTextureLoader : MonoBehaviour
{
    public GameSceneController Controller;
    public Material[] HomeMaterials;
    public Material AwayMaterial;
    public GameObject CrowdTextureLoaderPrefab;
    public float ColorFade = 0.9f;

    // Use this for initialization
    void Start()
    {
        GameObject creator = (GameObject)GameObject.Instantiate(CrowdTextureLoaderPrefab);
        CrowdTextureCreator texture = creator.GetComponent<CrowdTextureCreator>();
        Color color = Controller.Game.Players[Controller.Game.HomePlayerIndex].Team.TeamColor;
        // With ColorFade 0.9, an opaque team colour ends up at alpha 0.9.
        color.a *= ColorFade;
        texture.CrowdColor = color;
        foreach (Material material in HomeMaterials)
        {
            material.SetTexture("_MainTex", texture.Texture);
        }

        color = Controller.Game.Players[Controller.Game.AwayPlayerIndex].Team.TeamColor;
        color.a *= ColorFade;
        // Changing the colour clears the creator's cache, so the next read renders a new texture;
        // the home materials keep the first one.
        texture.CrowdColor = color;
        RenderTexture renderTexture = texture.Texture;
        AwayMaterial.SetTexture("_MainTex", renderTexture);

        // Deactivating first stops the creator at once, because Destroy only takes effect at the
        // end of the frame.
        creator.SetActive(false);
        Destroy(creator);
    }
}
