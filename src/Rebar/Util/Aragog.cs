/*
 * Process-wide singleton that turns Unity application pause, focus and quit messages into C#
 * events and prioritized action lists. It also routes JSON messages from native code to registered
 * callbacks. The static constructor builds the single instance. That instance creates a GameObject
 * carrying the nested AragogBehaviour, which receives the messages and reads state back through
 * Instance. Pause and shutdown actions with priority 0 go to the plain event. Other priorities are
 * kept in a SortedList and run in ascending key order around that event. Callbacks are looked up
 * by the message field in two dictionaries: one persistent, and one whose entries are removed
 * after they fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Util
{
public class Aragog
{
	private static readonly Aragog instance;

	/// <summary>
	/// Runs once, on first use of the type. The GameObject creation and the Java lookup in the
	/// constructor happen at that moment.
	/// </summary>
	static Aragog()
	{
		instance = new Aragog();
	}

	public static Aragog Instance
	{
		get
		{
			return instance;
		}
	}

	private AragogBehaviour behaviour;

	/// <summary>
	/// Keys are int priorities and values are the combined Action for that priority. Invoke relies
	/// on SortedList keeping the keys in ascending order.
	/// </summary>
	private SortedList onShutdownActions = new SortedList();
	private SortedList onPauseActions = new SortedList();

	private Aragog()
	{
		InitializeAragogBehaviour();
	}

	private void InitializeAragogBehaviour()
	{
		// Awake on this component calls DontDestroyOnLoad, so the object survives scene loads and
		// keeps receiving messages.
		behaviour = new GameObject("Aragog").AddComponent<AragogBehaviour>();

		//initialize LastHandledURL
		LastHandledURL = GetLastHandledURL();
	}

	private static string GetLastHandledURL()
	{
		using (AndroidJavaClass jc = new AndroidJavaClass("com.valdarel.unityjavabridge.LaunchFromURL"))
		{
			return jc.GetStatic<string>("launchURL");
		}
	}

	public void RunOnPause(Action action, int priority = 0)
	{
		AddPrioritizedRun(action, onPauseActions, ref OnPause, priority);
	}

	public void RemoveRunOnPause(Action action, int priority = 0)
	{
		RemovePrioritizedRun(action, onPauseActions, ref OnPause, priority);
	}

	public void RunOnShutdown(Action action, int priority = 0)
	{
		AddPrioritizedRun(action, onShutdownActions, ref OnShutdown, priority);
	}

	public void RemoveRunOnShutdown(Action action, int priority = 0)
	{
		RemovePrioritizedRun(action, onShutdownActions, ref OnShutdown, priority);
	}

	/// <summary>
	/// Priority 0 means the plain event, which Invoke runs after every negative priority and before
	/// every positive one. For example, actions at -1, 0 and 2 run in the order -1, event, 2.
	/// </summary>
	private static void AddPrioritizedRun(Action action, SortedList list, ref Action defaultAction, int priority)
	{
		if (priority == 0)
		{
			defaultAction += action;
		}
		//we're adding to the list
		else if (list.ContainsKey(priority))
		{
			// A key can already hold null, because removing its last action keeps the key. In that
			// case the new action simply replaces the null.
			Action priorityAction = (Action)list [priority];
			if (priorityAction == null)
			{
				priorityAction = action;
			}
			else
			{
				priorityAction += action;
			}
			list [priority] = priorityAction;
		}
		//we're creating an entry in the list
		else
		{
			list [priority] = action;
		}
	}

	private static void RemovePrioritizedRun(Action action, SortedList list, ref Action defaultAction, int priority)
	{
		// Key 0 is never stored in the list, so for priority 0 only the event changes.
		if (priority == 0)
		{
			defaultAction -= action;
		}
		//we're removing from the list
		if (list.ContainsKey(priority))
		{
			Action priorityAction = (Action)list [priority];
			if (priorityAction != null)
			{
				priorityAction -= action;
				// The key stays even when the delegate becomes null. Invoke skips null entries.
				list [priority] = priorityAction;
			}
		}
	}

	public void SimulateHandleURL(string url)
	{
		// Goes through Unity's SendMessage to the behaviour's private ApplyURL, the same path a
		// real URL takes.
		behaviour.SendMessage("ApplyURL", url);
	}

	public string RegisterOneShotCallback(Action<Dictionary<string, object>> callback)
	{
		return RegisterUniqueCallback(callback, true);
	}

	/// <summary>
	/// The key is a fresh GUID, retried if it is already in use. Native code triggers the callback
	/// by sending this id as the message name.
	/// </summary>
	public string RegisterUniqueCallback(Action<Dictionary<string, object>> callback, bool oneShot = false)
	{
		string guid;
		Dictionary<string, Action<Dictionary<string, object>>> dict = GetCallbackDictionary(oneShot);
		do
		{
			guid = System.Guid.NewGuid().ToString();
		}
		while (dict.ContainsKey(guid));
		dict[guid] = callback;
		return guid;
	}

	public void RegisterCallback(string methodName, Action<Dictionary<string, object>> callback, bool oneShot = false)
	{
		Dictionary<string, Action<Dictionary<string, object>>> dict = GetCallbackDictionary(oneShot);

		// Combine places the new callback ahead of any already stored under this name, so it runs
		// first.
		Delegate newCallback = Delegate.Combine(callback, dict.Get(methodName));
		dict[methodName] = (Action<Dictionary<string, object>>)newCallback;
	}

	public void UnregisterCallback(string methodName, Action<Dictionary<string, object>> callback)
	{
		// Removes the callback from both the persistent and the one-shot dictionary. A name with
		// nothing left is deleted rather than kept with an empty delegate.
		ForAllCallbacks(dict =>
		{
			Action<Dictionary<string, object>> action = dict.Get(methodName);
			action -= callback;
			if (action == null || action.GetInvocationList().Length == 0)
			{
				dict.Remove(methodName);
			}
			else
			{
				dict[methodName] = action;
			}
		});
	}

	private void ForAllCallbacks(Action<Dictionary<string, Action<Dictionary<string, object>>>> action)
	{
		if (Callbacks != null)
		{
			action(Callbacks);
			// Emptied dictionaries are set back to null. NativeCallback checks for null to skip
			// parsing when nothing is registered, and GetCallbackDictionary recreates them on
			// demand.
			if (Callbacks.Count == 0)
			{
				Callbacks = null;
			}
		}
		if (OneShotCallbacks != null)
		{
			action(OneShotCallbacks);
			if (OneShotCallbacks.Count == 0)
			{
				OneShotCallbacks = null;
			}
		}
	}

	private Dictionary<string, Action<Dictionary<string, object>>> GetCallbackDictionary(bool oneShot)
	{
		Dictionary<string, Action<Dictionary<string, object>>> dict = oneShot ? OneShotCallbacks : Callbacks;
		if (dict == null)
		{
			dict = new Dictionary<string, Action<Dictionary<string, object>>>();
			if (oneShot)
			{
				OneShotCallbacks = dict;
			}
			else
			{
				Callbacks = dict;
			}
		}
		return dict;
	}

	private class AragogBehaviour : MonoBehaviour
	{
		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		//execute all actions in order of priority supplied (negative to positive)
		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				Invoke(Instance.OnPause, Instance.onPauseActions);
			}
			else
			{
				Invoke(Instance.OnResume);
			}
		}

		void OnApplicationFocus(bool focusStatus)
		{
			if (focusStatus)
			{
				Invoke(Instance.OnFocus);
			}
			else
			{
				Invoke(Instance.OnUnfocus);
			}
		}

		void OnApplicationQuit()
		{
			Invoke(Instance.OnShutdown, Aragog.instance.onShutdownActions);
		}

		/// <summary>
		/// Walks the priorities in ascending order and fires the plain event once, just before the
		/// first positive key. If there is no positive key, the event fires at the end. For
		/// example, keys -5 and 3 run -5, event, 3, while a single key -2 runs -2, then the event.
		/// </summary>
		private static void Invoke(Action action, SortedList prioritizedActions = null)
		{
			if (prioritizedActions != null)
			{
				bool eventInvoked = false;
				for (int i = 0; i < prioritizedActions.Count; ++i)
				{
					int priority = (int)prioritizedActions.GetKey(i);
					if (!eventInvoked && priority > 0)
					{
						eventInvoked = true;
						if (action != null)
						{
							action();
						}
					}
					Action priorityAction = (Action)prioritizedActions.GetByIndex(i);
					if (priorityAction != null)
					{
						priorityAction();
					}
				}
				if (!eventInvoked && (action != null))
				{
					action();
				}
			}
			else
			{
				if (action != null)
				{
					action();
				}
			}
		}

		private void NativeCallback(string jsonStr)
		{
			if (Instance.Callbacks != null || Instance.OneShotCallbacks != null)
			{
				string message;
				Dictionary<string, object> userData = null;

				JSONObject message_obj = JSONObject.Parse(jsonStr);
				if (message_obj != null)
				{
					Dictionary<string, object> message_dic = message_obj.ToDictionary();
					// A missing message field becomes an empty string, and userData stays null
					// when it is absent.
					message = message_dic.Get("message", string.Empty);
					userData = message_dic.Get("userData", userData);
				}
				else
				{
					return;
				}

				Instance.ForAllCallbacks(dict =>
				{
					Action<Dictionary<string, object>> action = dict.Get(message);
					if (action != null)
					{
						action(userData);

						// One-shot entries are removed after their first match, so a one-shot id
						// fires only once.
						if (dict == Instance.OneShotCallbacks)
						{
							dict.Remove(message);
						}
					}
				});
			}
		}

		private void HandleURL()
		{
			ApplyURL(GetLastHandledURL());
		}

		private void ApplyURL(string url)
		{
			// A null URL is ignored, and LastHandledURL keeps its previous value.
			if (url != null)
			{
				Debug.Log("HandleURL(" + url + ")");
				Aragog.instance.LastHandledURL = url;
				if (Aragog.instance.OnHandleURL != null)
				{
					Aragog.instance.OnHandleURL(url);
				}
			}
		}
	}

	public string LastHandledURL;

	private Dictionary<string, Action<Dictionary<string, object>>> Callbacks;
	private Dictionary<string, Action<Dictionary<string, object>>> OneShotCallbacks;

	public event Action OnPause;

	public event Action OnResume;

	public event Action OnFocus;

	public event Action OnUnfocus;

	public event Action OnShutdown;

	public event Action<string> OnHandleURL;
}
}
