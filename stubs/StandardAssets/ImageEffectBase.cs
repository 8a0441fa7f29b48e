// Stand-in for Unity's standard-asset ImageEffectBase: holds the effect shader and the material made
// from it; the component turns itself off in Start when it has no shader. Nothing is rendered.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour
{
	public Shader shader;

	private Material m_Material;

	protected virtual void Start()
	{
		if (shader == null)
			enabled = false;
	}

	protected Material material
	{
		get
		{
			if (m_Material == null)
				m_Material = new Material(shader);
			return m_Material;
		}
	}
}
