// Stand-in for the Unity engine: textures (Texture, Texture2D, RenderTexture) and Sprite. No pixels are
// held or drawn; sizes, settings and the sprite geometry that callers compute with are kept.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7
	}

	public enum SpritePackingMode
	{
		Tight = 0,
		Rectangle = 1
	}

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public TextureWrapMode wrapMode;

		public virtual int width { get { return m_Width; } }
		public virtual int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}
	}

	public class RenderTexture : Texture
	{
		private readonly int m_Depth;
		private readonly RenderTextureFormat m_Format;
		private bool created;

		public bool useMipMap;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			m_Depth = depth;
			m_Format = format;
		}

		// The texture exists on the device once created, which rendering into it also does.
		public bool Create()
		{
			created = true;
			return true;
		}

		public bool IsCreated() { return created; }
	}

	public class Sprite : Object
	{
		private Texture2D m_Texture;
		private Rect m_Rect;
		private Vector2 m_Pivot;
		private float m_PixelsPerUnit = 100f;

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }

		// Not packed into an atlas here, so it fills its own rectangle of its texture.
		public Rect textureRect { get { return m_Rect; } }
		public bool packed { get { return false; } }
		public SpritePackingMode packingMode { get { return SpritePackingMode.Rectangle; } }

		// Local-space box: the rect in world units, placed so the pivot is at the origin.
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f);
				Vector3 center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
				if (m_Rect.width == 0f && m_Rect.height == 0f) size.z = 0f;
				return new Bounds(center, size);
			}
		}

		// pivot is relative to the rect: (0.5, 0.5) is its centre.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.m_Texture = texture;
			sprite.m_Rect = rect;
			sprite.m_Pivot = pivot;
			sprite.m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
			return sprite;
		}
	}
}
