// Stand-in for the Unity engine: Mesh, TextMesh, Font and CharacterInfo. Meshes keep their data,
// text meshes their settings; a font records the characters requested of it, as its glyph atlas would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];
		private Color[] m_Colors = new Color[0];
		private int[] m_Triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				int[] t = value ?? new int[0];
				foreach (int index in t)
				{
					if (index < 0 || index >= m_Vertices.Length)
						throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices.");
				}
				m_Triangles = (int[])t.Clone();
			}
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Uv = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
		}

		internal Bounds VertexBounds()
		{
			if (m_Vertices.Length == 0) return new Bounds();
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			return b;
		}
	}

	public struct CharacterInfo
	{
		// The character's code.
		public int index;
		// The font size it was rendered at.
		public int size;
	}

	public sealed class Font : Object
	{
		private readonly List<CharacterInfo> characters = new List<CharacterInfo>();

		public Material material;

		// Raised when the glyph atlas of a font has been rebuilt with new characters.
		public static event Action<Font> textureRebuilt;

		public CharacterInfo[] characterInfo { get { return characters.ToArray(); } }

		// Adds the characters not yet held at this size; the atlas then counts as rebuilt.
		public void RequestCharactersInTexture(string characters, int size)
		{
			if (characters == null) return;
			bool added = false;
			foreach (char c in characters)
			{
				if (this.characters.Exists(info => info.index == c && info.size == size)) continue;
				this.characters.Add(new CharacterInfo { index = c, size = size });
				added = true;
			}
			if (added && textureRebuilt != null) textureRebuilt(this);
		}
	}

	public sealed class TextMesh : Component
	{
		public string text = string.Empty;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public TextAnchor anchor;
		public Color color = Color.white;
	}
}
