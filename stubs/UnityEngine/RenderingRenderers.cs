// Stand-in for the Unity engine: renderers (Renderer, MeshRenderer, SpriteRenderer, LineRenderer) and
// MeshFilter. Nothing is drawn; materials, sorting, property blocks and line points are kept, and
// bounds are worked out from the mesh or sprite and the transform.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		// Sorting layers are project settings, which are absent: "Default" is 0 and each new name gets
		// the next id the first time it is used.
		private static readonly List<string> sortingLayers = new List<string> { "Default" };

		public bool enabled = true;
		public Material sharedMaterial;
		public int sortingOrder;
		public int sortingLayerID;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		public bool receiveShadows = true;

		// Instance id of the renderer that made sharedMaterial its own copy (a clone's id differs).
		private int materialOwnerId;

		public string sortingLayerName
		{
			get
			{
				lock (sortingLayers)
				{
					return sortingLayerID >= 0 && sortingLayerID < sortingLayers.Count ? sortingLayers[sortingLayerID] : string.Empty;
				}
			}
			set
			{
				string name = string.IsNullOrEmpty(value) ? "Default" : value;
				lock (sortingLayers)
				{
					int id = sortingLayers.IndexOf(name);
					if (id < 0)
					{
						sortingLayers.Add(name);
						id = sortingLayers.Count - 1;
					}
					sortingLayerID = id;
				}
			}
		}

		// As in Unity, reading material gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (materialOwnerId != GetInstanceID() && sharedMaterial != null)
				{
					sharedMaterial = new Material(sharedMaterial);
					materialOwnerId = GetInstanceID();
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				materialOwnerId = GetInstanceID();
			}
		}

		// Nothing is drawn, so a property block changes nothing.
		public void SetPropertyBlock(MaterialPropertyBlock properties) { }

		// World-space box around what would be drawn.
		public Bounds bounds
		{
			get
			{
				Bounds local;
				if (!LocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 min = local.min, max = local.max;
				Bounds b = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
				}
				return b;
			}
		}

		internal virtual bool LocalBounds(out Bounds local)
		{
			local = new Bounds();
			return false;
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override bool LocalBounds(out Bounds local)
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			if (mesh == null || mesh.vertices.Length == 0)
			{
				local = new Bounds();
				return false;
			}
			local = mesh.VertexBounds();
			return true;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override bool LocalBounds(out Bounds local)
		{
			local = sprite != null ? sprite.bounds : new Bounds();
			return sprite != null;
		}
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[2];
		private float startWidth = 1f;
		private float endWidth = 1f;
		private Color startColor = Color.white;
		private Color endColor = Color.white;

		public void SetVertexCount(int count)
		{
			if (count < 0) count = 0;
			System.Array.Resize(ref positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}
}
