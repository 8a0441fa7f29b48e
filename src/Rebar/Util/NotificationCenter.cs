using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rebar.Util
{
	/// <summary>
	/// Delivers notifications by name to the observers registered for that name, either from any
	/// sender or from one sender only.
	/// </summary>
	/// <remarks>
	/// The observer is the handler's target object, or the declaring type for a static handler.
	/// AddObserver returns it as the receipt that RemoveObserver takes. Unless holdObserverWeakly is
	/// false the center holds the observer weakly: an observer nothing else references goes away
	/// with its registrations, which is why callers keep the receipt of an anonymous handler. An
	/// observer that is a destroyed engine object is not called and is dropped. Registering the
	/// same handler for the same name and sender again adds nothing. Safe to use from any thread;
	/// handlers run on the posting thread.
	/// </remarks>
	public class NotificationCenter
	{
		public delegate void NotificationHandler(Notification note);

		private static readonly NotificationCenter defaultCenter = new NotificationCenter();

		public static NotificationCenter DefaultCenter { get { return defaultCenter; } }

		private readonly List<Registration> registrations = new List<Registration>();

		public object AddObserver(NotificationHandler handler, string name, object sender = null, bool holdObserverWeakly = true)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			var registration = new Registration(handler, name, sender, holdObserverWeakly);
			lock (registrations)
			{
				foreach (Registration existing in registrations)
				{
					if (!existing.Removed && existing.SameAs(registration))
						return existing.RawObserver;
				}
				registrations.Add(registration);
			}
			return registration.RawObserver;
		}

		/// <summary>Removes every registration of the observer.</summary>
		public void RemoveObserver(object observer)
		{
			Remove(observer, false, null, false, null);
		}

		/// <summary>Removes the observer's registrations for the name, whatever their sender.</summary>
		public void RemoveObserver(object observer, string name)
		{
			Remove(observer, true, name, false, null);
		}

		public void RemoveObserver(object observer, string name, object sender)
		{
			Remove(observer, true, name, true, sender);
		}

		public void PostNotification(string name, object sender = null, IDictionary<string, object> userInfo = null)
		{
			PostNotification(new Notification(name, sender, userInfo));
		}

		/// <summary>
		/// Calls, in registration order, each observer registered at the time of posting that is
		/// still registered when its turn comes. An exception in one handler is logged and the
		/// others still run.
		/// </summary>
		public void PostNotification(Notification note)
		{
			var matching = new List<Registration>();
			lock (registrations)
			{
				registrations.RemoveAll(r => r.Removed || r.RawObserver == null);
				foreach (Registration r in registrations)
				{
					if ((r.Name == null || r.Name == note.Name) && (r.Sender == null || ReferenceEquals(r.Sender, note.Sender)))
						matching.Add(r);
				}
			}
			foreach (Registration r in matching)
			{
				NotificationHandler handler;
				lock (registrations)
				{
					handler = r.Removed ? null : r.GetHandler();
					if (handler == null)
						r.Removed = true;
				}
				if (handler == null)
					continue;
				try
				{
					handler(note);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}

		/// <summary>Posts now when called on the main thread, otherwise on the main thread's next frame.</summary>
		public void PostNotificationOnMainThread(string name, object sender, IDictionary<string, object> userInfo = null)
		{
			if (ThreadingUtil.Instance.IsMainThread)
				PostNotification(name, sender, userInfo);
			else
				ThreadingUtil.Instance.RunOnUnityMainThread(() => PostNotification(name, sender, userInfo));
		}

		private void Remove(object observer, bool byName, string name, bool bySender, object sender)
		{
			if (observer == null)
				return;
			lock (registrations)
			{
				foreach (Registration r in registrations)
				{
					if (ReferenceEquals(r.RawObserver, observer) && (!byName || r.Name == name) && (!bySender || ReferenceEquals(r.Sender, sender)))
						r.Removed = true;
				}
				registrations.RemoveAll(r => r.Removed);
			}
		}

		private sealed class Registration
		{
			public readonly string Name;
			public readonly object Sender;
			public bool Removed;
			private readonly MethodInfo method;
			private readonly NotificationHandler handler;
			private readonly object observer;
			private readonly WeakReference weakObserver;

			public Registration(NotificationHandler handler, string name, object sender, bool weak)
			{
				Name = name;
				Sender = sender;
				method = handler.Method;
				if (handler.Target == null)
				{
					observer = handler.Method.DeclaringType;
					this.handler = handler;
				}
				else if (weak)
				{
					weakObserver = new WeakReference(handler.Target);
				}
				else
				{
					observer = handler.Target;
					this.handler = handler;
				}
			}

			/// <summary>The observer as registered; null once a weakly held one is collected.</summary>
			public object RawObserver
			{
				get { return weakObserver != null ? weakObserver.Target : observer; }
			}

			public bool SameAs(Registration other)
			{
				return ReferenceEquals(RawObserver, other.RawObserver) && method == other.method && Name == other.Name && ReferenceEquals(Sender, other.Sender);
			}

			/// <summary>Null when the observer is gone or a destroyed engine object.</summary>
			public NotificationHandler GetHandler()
			{
				object target = RawObserver;
				var engineObject = target as UnityEngine.Object;
				if (target == null || (!ReferenceEquals(engineObject, null) && engineObject == null))
					return null;
				if (handler != null)
					return handler;
				return (NotificationHandler)Delegate.CreateDelegate(typeof(NotificationHandler), target, method);
			}
		}
	}
}
