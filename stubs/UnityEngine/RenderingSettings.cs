// Stand-in for the Unity engine: GL, Graphics and Gizmos. Draw calls draw nothing (there is no screen).
// QualitySettings is in PlatformQuality.cs.
namespace UnityEngine
{
	public static class GL
	{
		// No frame buffer here to clear.
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}

	public static class Graphics
	{
		// No pixels are held, so there is nothing to copy through the material.
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public static class Gizmos
	{
		// Gizmos are drawn by the editor only; the matrix is kept.
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
