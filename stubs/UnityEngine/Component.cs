// Stand-in for the Unity engine: Component and Behaviour (the parts every script and engine component share).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Component passes lookups, tag and SendMessage on to its GameObject; Behaviour keeps an
	/// enabled flag and sends the engine's enable or disable calls to scripts.
	/// </summary>
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } internal set { go = value; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool on = true;

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				// Only scripts react here: disabling another Behaviour, such as an Animator,
				// changes just this flag, and the frame loop still steps it, unlike Unity, which
				// stops it.
				if (this is MonoBehaviour mb && !(go is null) && go.inScene && go.activeInHierarchy)
				{
					if (value) Engine.TryActivate(mb);
					else Engine.Deactivate(mb, false);
				}
			}
		}

		public bool isActiveAndEnabled { get { return on && !(go is null) && go.activeInHierarchy; } }
	}
}
