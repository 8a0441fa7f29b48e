// Stand-in for the Unity engine: Transform hierarchy (world values composed through the parents) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp = Vector3.zero, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentT is null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT is null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT is null ? lr : parentT.rotation * lr; }
			set { lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Matrix4x4 localToWorldMatrix
		{
			get { var m = Matrix4x4.TRS(lp, lr, ls); return parentT is null ? m : parentT.localToWorldMatrix * m; }
		}

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public Transform root { get { return parentT is null ? this : parentT.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public int GetSiblingIndex() { return parentT is null ? Engine.RootIndex(gameObject) : parentT.children.IndexOf(this); }
		/// <summary>
		/// On a root transform this does nothing here, while Unity reorders the root objects of the
		/// scene.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (parentT is null) return;
			parentT.children.Remove(this);
			parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			for (var t = p; !(t is null); t = t.parentT)
				if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make a transform its own descendant: " + name); return; }
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = gameObject.activeInHierarchy;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				ls = p is null ? scale : Divide(scale, p.lossyScale);
			}
			if (!(p is null) && !p.gameObject.inScene && gameObject.inScene) Engine.MoveToAssets(gameObject);
			if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !was);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			var v = lp + lr * Vector3.Scale(ls, point);
			return parentT is null ? v : parentT.TransformPoint(v);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			var v = parentT is null ? position : parentT.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(lr) * (v - lp), ls);
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo) { Apply(Quaternion.Euler(eulerAngles), relativeTo); }
		public void Rotate(float x, float y, float z) { Apply(Quaternion.Euler(x, y, z), Space.Self); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo) { Apply(Quaternion.AngleAxis(angle, axis), relativeTo); }
		void Apply(Quaternion q, Space relativeTo)
		{
			if (relativeTo == Space.Self) lr = lr * q;
			else rotation = q * rotation;
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}
	}

	public sealed class RectTransform : Transform
	{
		/// <summary>
		/// Kept apart from localPosition here; in Unity the anchored position is tied to the local
		/// position, so setting one moves the other.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		/// <summary>
		/// Always centred on the transform and built from sizeDelta alone, so a sizeDelta of (100,
		/// 40) gives x from -50 to 50 and y from -20 to 20. Unity instead computes the rect from
		/// the anchors, the pivot and the parent's size, and sizeDelta equals the size only when
		/// the anchors meet.
		/// </summary>
		public Rect rect { get { return new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}
}
