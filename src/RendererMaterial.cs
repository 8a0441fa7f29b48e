using System;
using UnityEngine;

/// <summary>
/// A renderer whose own material instance takes a texture, so the texture goes on just that part of
/// the model.
/// </summary>
[Serializable]
public class RendererMaterial
{
	public Renderer Renderer;
	public Material Material
	{
		get { return Renderer.material; }
	}
}
