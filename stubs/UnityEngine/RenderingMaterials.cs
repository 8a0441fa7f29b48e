// Stand-in for the Unity engine: Shader, Material and MaterialPropertyBlock. Shaders do not run; the
// property values set on a material are kept by property id and read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		// The same id for the same name for the whole run.
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id))
				{
					id = ids.Count + 1;
					ids[name] = id;
				}
				return id;
			}
		}

		// One shader object per name.
		public static Shader Find(string name)
		{
			lock (shaders)
			{
				Shader shader;
				if (!shaders.TryGetValue(name, out shader) || shader == null)
				{
					shader = new Shader();
					shader.name = name;
					shaders[name] = shader;
				}
				return shader;
			}
		}
	}

	// Property values by id, for Material. A set makes a new table, so a
	// shallow copy of an owner (as Instantiate makes) never shares later changes with the original.
	internal static class ShaderProperties
	{
		public static readonly Dictionary<int, object> Empty = new Dictionary<int, object>();

		public static Dictionary<int, object> With(Dictionary<int, object> values, int id, object value)
		{
			var copy = new Dictionary<int, object>(values);
			copy[id] = value;
			return copy;
		}

		public static T Get<T>(Dictionary<int, object> values, int id, T fallback)
		{
			object value;
			return values.TryGetValue(id, out value) && value is T ? (T)value : fallback;
		}
	}

	public class Material : Object
	{
		private static readonly int ColorId = Shader.PropertyToID("_Color");
		private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

		private Dictionary<int, object> properties = ShaderProperties.Empty;
		private Vector2 m_MainTextureOffset;

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			properties = source.properties;
			m_MainTextureOffset = source.m_MainTextureOffset;
		}

		public Color color { get { return GetColor(ColorId); } set { SetColor(ColorId, value); } }
		public Texture mainTexture { get { return GetTexture(MainTexId); } set { SetTexture(MainTexId, value); } }
		public Vector2 mainTextureOffset { get { return m_MainTextureOffset; } set { m_MainTextureOffset = value; } }

		public void SetColor(int nameID, Color value) { properties = ShaderProperties.With(properties, nameID, value); }
		public Color GetColor(int nameID) { return ShaderProperties.Get(properties, nameID, nameID == ColorId ? Color.white : Color.clear); }

		public void SetFloat(int nameID, float value) { properties = ShaderProperties.With(properties, nameID, value); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { properties = ShaderProperties.With(properties, nameID, value); }
		public Texture GetTexture(int nameID) { return ShaderProperties.Get<Texture>(properties, nameID, null); }
	}

	// Nothing is drawn, so the values a block is given are not kept.
	public sealed class MaterialPropertyBlock
	{
		public void Clear() { }

		public void SetColor(string name, Color value) { }
		public void SetColor(int nameID, Color value) { }

		public void SetTexture(string name, Texture value) { }
		public void SetTexture(int nameID, Texture value) { }
	}
}
