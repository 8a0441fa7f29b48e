// Stand-in for the Unity engine: GameObject (components, activation, tags, Find, SendMessage by method name).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene = true;
		internal bool keepOnLoad;
		bool active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			components.Add(new Transform { gameObject = this });
			if (inScene) Engine.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any text is accepted as a tag in this stub. Unity throws when the tag is not defined in
		/// its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept as the layer in this stub. Unity logs an error and leaves the layer
		/// unchanged when the value is outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { var p = transform.parent; return active && (p is null || p.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return transform;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var r in new[] { req.m_Type0, req.m_Type1 })
					if (r != null && GetComponent(r) is null) AddComponent(r);
			if (typeof(RectTransform).IsAssignableFrom(componentType)) return Engine.MakeRectTransform(this, componentType);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && inScene && activeInHierarchy) Engine.TryActivate(mb);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { var l = new List<T>(); Collect(l, false, true); return l.ToArray(); }
		public T GetComponentInChildren<T>() { var l = new List<T>(); Collect(l, true, false); return l.Count > 0 ? l[0] : default(T); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, true, includeInactive); return l.ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (var t = transform; !(t is null); t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T found) return found;
			return default(T);
		}

		void Collect<T>(List<T> into, bool children, bool includeInactive)
		{
			if (!children || includeInactive || activeInHierarchy)
				foreach (var c in components) if (c is T t && !c.destroyed) into.Add(t);
			if (children) foreach (var child in transform.children) child.gameObject.Collect(into, true, includeInactive);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)   // messages are not sent to inactive objects
				foreach (var c in components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) received |= Engine.SendTo(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (var go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (name.IndexOf('/') < 0 ? go.name == name : PathOf(go).EndsWith(name.StartsWith("/") ? name : "/" + name, StringComparison.Ordinal)
					&& (!name.StartsWith("/") || PathOf(go) == name))
					return go;
			}
			return null;
		}

		static string PathOf(GameObject go)
		{
			var p = go.transform.parent;
			return (p is null ? "" : PathOf(p.gameObject)) + "/" + go.name;
		}
	}
}
