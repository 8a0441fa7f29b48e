using UnityEngine;

/// <summary>
/// The ice surface texture with the home team's logo at centre ice: the logo is put on the logo
/// renderer that the ice camera draws into RenderTarget.
/// </summary>
public class IceTextureCreator : MonoBehaviour
{
	public Renderer LogoRenderer;
	public RenderTexture RenderTarget;

	private Texture2D logoTexture;

	public Texture2D LogoTexture
	{
		get { return logoTexture; }
		set
		{
			logoTexture = value;
			if (LogoRenderer != null) LogoRenderer.material.mainTexture = value;
		}
	}

	/// <summary>The finished ice texture; the bare logo when there is no render target.</summary>
	public Texture Texture
	{
		get { return RenderTarget != null ? (Texture)RenderTarget : logoTexture; }
	}
}
