// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>). An event's persistent
// calls (an object and the name of its method, as a scene file holds them) are serialized with it, so a copy made by
// Instantiate calls the copy's object; listeners added at run time are not copied, as in Unity. A persistent call to a
// method that takes the event's argument gets it (Unity's dynamic call); one to a method without parameters is called
// without it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		class PersistentCall
		{
			[SerializeField] internal Object target;
			[SerializeField] internal string methodName;
		}

		[SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();

		internal void AddPersistentListener(Object target, string methodName)
		{
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		/// <summary>The persistent calls (none to an object destroyed), with the event's argument where the method takes it.</summary>
		protected void InvokePersistent<T0>(T0 arg, bool hasArg)
		{
			const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (var call in persistentCalls.ToArray())
			{
				if (call.target == null) continue;
				var type = call.target.GetType();
				var dynamic = hasArg ? type.GetMethod(call.methodName, Any, null, new[] { typeof(T0) }, null) : null;
				if (dynamic != null) ((UnityAction<T0>)Delegate.CreateDelegate(typeof(UnityAction<T0>), call.target, dynamic))(arg);
				else ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.target, type.GetMethod(call.methodName, Any, null, Type.EmptyTypes, null)))();
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> runtimeCalls = new List<UnityAction>();

		public void AddListener(UnityAction call) { runtimeCalls.Add(call); }
		public void RemoveListener(UnityAction call) { runtimeCalls.Remove(call); }

		/// <summary>The persistent calls first, then the listeners added at run time, as in Unity.</summary>
		public void Invoke()
		{
			InvokePersistent<object>(null, false);
			foreach (var call in runtimeCalls.ToArray()) call();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> runtimeCalls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { runtimeCalls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { runtimeCalls.Remove(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0, true);
			foreach (var call in runtimeCalls.ToArray()) call(arg0);
		}
	}
}
