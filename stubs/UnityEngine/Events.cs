// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent). An event's persistent calls (an object
// and the name of its method, as a scene file holds them) are serialized with it, so a copy made by Instantiate calls
// the copy's object; listeners added at run time are not copied, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		[Serializable]
		class PersistentCall
		{
			[SerializeField] internal Object target;
			[SerializeField] internal string methodName;
		}

		[SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
		[NonSerialized] List<UnityAction> runtimeCalls = new List<UnityAction>();

		public void AddListener(UnityAction call) { runtimeCalls.Add(call); }
		public void RemoveListener(UnityAction call) { runtimeCalls.Remove(call); }

		internal void AddPersistentListener(Object target, string methodName)
		{
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		/// <summary>The persistent calls first (none to an object destroyed), then the listeners added at run time, as in Unity.</summary>
		public void Invoke()
		{
			foreach (var call in persistentCalls.ToArray())
				if (call.target != null)
				{
					var method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
					((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.target, method))();
				}
			foreach (var call in runtimeCalls.ToArray()) call();
		}
	}
}
