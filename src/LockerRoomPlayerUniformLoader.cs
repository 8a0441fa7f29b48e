/*
 * Builds the preview uniform texture. When the team's font has one glyph for each of the 36
 * letters and digits, a UniformTextureCreator renders the name, number and skin color into a
 * custom texture. Otherwise the team's plain uniform texture is used. Either way, the base loader
 * then applies the texture.
 */
using UnityEngine;

public class LockerRoomPlayerUniformLoader : PlayerUniformLoader
{
    public GameObject UniformTextureCreatorPrefab;
    public bool CacheUniformLoader;

    public string Name { get; set; }
    public string Number { get; set; }
    public int SkinColor { get; set; }

    private UniformTextureCreator uniformCreator;

    public override void LoadUniform()
    {
        if (this.UniformResources.FontCharacters != null && UniformResources.FontCharacters.Length == "abcdefghijklmnopqrstuvwxyz0123456789".Length)
        {
            GameObject go;
            // The creator object is reused if cached. After a non-cached run it has been
            // destroyed, and Unity's null check then reports it null, so a fresh one is made.
            if(uniformCreator == null)
            {
                go = UnityEngine.Object.Instantiate(UniformTextureCreatorPrefab);
                uniformCreator = go.GetComponent<UniformTextureCreator>();
            }
            else
            {
                go = uniformCreator.gameObject;
                go.SetActive(true);
            }

            uniformCreator.SetTeamResources(this.UniformResources, this.Name, this.Number, this.SkinColor);
            this.UniformTexture = uniformCreator.Texture;
            // Deactivated after its texture is taken; the object is kept for reuse only when
            // CacheUniformLoader is set.
            go.SetActive(false);
            if(!CacheUniformLoader)
            {
                Destroy(go);
                go = null;
            }
        }
        else
        {
            this.UniformTexture = this.UniformResources.UniformTexture;
        }

        base.LoadUniform();
    }
}
