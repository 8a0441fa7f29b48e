/*
 * Hands the logo to an IceTextureCreator and shows the texture it produces as this renderer's main
 * texture through a property block.
 */
using UnityEngine;

public class RenderTextureOnRinkLogoScene : MonoBehaviour {
	public IceTextureCreator Loader;
	public Texture2D LogoTexture;

	// Use this for initialization
	void Start () {
		Loader.LogoTexture = LogoTexture;
		var props = new MaterialPropertyBlock();
		props.SetTexture("_MainTex", Loader.Texture);
		GetComponent<Renderer>().SetPropertyBlock(props);
	}
}
