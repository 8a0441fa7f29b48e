using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Runs the app's one-time setup: Initialize sends DoInitialization to every component on this
	/// object (the subclass's own and helpers such as CrashHandlerInit), once. By default this
	/// happens in Awake; a scene that wants to start it itself clears InitializeOnAwake first.
	/// </summary>
	public class InitializationScript : MonoBehaviour
	{
		public bool InitializeOnAwake = true;

		private bool initialized;

		protected virtual void Awake()
		{
			if (InitializeOnAwake)
				Initialize();
		}

		public void Initialize()
		{
			if (initialized)
				return;
			initialized = true;
			SendMessage("DoInitialization", SendMessageOptions.DontRequireReceiver);
		}
	}
}
