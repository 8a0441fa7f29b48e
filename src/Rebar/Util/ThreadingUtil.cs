using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Runs work later on the engine's main thread: actions and coroutines after a delay, and work
	/// handed over from other threads (queued, and run in the next Update). A single instance on
	/// its own GameObject, kept across scene loads.
	/// </summary>
	public class ThreadingUtil : MonoBehaviour
	{
		private static ThreadingUtil instance;
		private static int mainThreadId = -1;
		private static readonly object queueLock = new object();
		private static readonly List<KeyValuePair<Action, float>> queued = new List<KeyValuePair<Action, float>>();

		/// <summary>The instance; created on first use, which must be on the main thread.</summary>
		public static ThreadingUtil Instance
		{
			get
			{
				if (instance == null)
				{
					mainThreadId = Thread.CurrentThread.ManagedThreadId;
					var go = new GameObject("ThreadingUtil");
					instance = go.AddComponent<ThreadingUtil>();
					DontDestroyOnLoad(go);
				}
				return instance;
			}
		}

		public bool IsMainThread
		{
			get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; }
		}

		private sealed class Receipt
		{
			public bool Cancelled;
		}

		/// <summary>
		/// Runs the action on a later frame, after delay seconds of game time (at least one frame).
		/// Returns a receipt for CancelRunLater. Call on the main thread.
		/// </summary>
		public object RunLater(Action action, float delay = 0f)
		{
			var receipt = new Receipt();
			StartCoroutine(RunAfterDelay(receipt, delay, action, null));
			return receipt;
		}

		/// <summary>Starts the coroutine on this object on a later frame, after delay seconds.</summary>
		public object RunLater(IEnumerator routine, float delay = 0f)
		{
			var receipt = new Receipt();
			StartCoroutine(RunAfterDelay(receipt, delay, null, routine));
			return receipt;
		}

		/// <summary>Stops a RunLater that has not run yet; a null or spent receipt is ignored.</summary>
		public void CancelRunLater(object receipt)
		{
			var r = receipt as Receipt;
			if (r != null)
				r.Cancelled = true;
		}

		/// <summary>Thread-safe: the action runs on the main thread in the next Update, then after delay seconds.</summary>
		public void RunOnUnityMainThread(Action action, float delay = 0f)
		{
			lock (queueLock)
			{
				queued.Add(new KeyValuePair<Action, float>(action, delay));
			}
		}

		/// <summary>Thread-safe: the coroutine is started on the main thread in the next Update.</summary>
		public void RunOnUnityMainThread(IEnumerator routine)
		{
			RunOnUnityMainThread(() => StartCoroutine(routine));
		}

		/// <summary>Runs the action on a pool thread after delay seconds of real time.</summary>
		public void RunOnBackgroundThread(Action action, float delay = 0f)
		{
			Task.Run(async () => {
				if (delay > 0)
					await Task.Delay(TimeSpan.FromSeconds(delay));
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			});
		}

		/// <summary>
		/// Walks a coroutine and the coroutines it yields as one sequence: a yielded IEnumerator is
		/// run in place, every other yielded value is passed on.
		/// </summary>
		public static IEnumerator FlattenCoroutine(IEnumerator routine)
		{
			var stack = new Stack<IEnumerator>();
			stack.Push(routine);
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
					continue;
				}
				var nested = top.Current as IEnumerator;
				if (nested != null)
					stack.Push(nested);
				else
					yield return top.Current;
			}
		}

		private void Awake()
		{
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		private void Update()
		{
			List<KeyValuePair<Action, float>> work;
			lock (queueLock)
			{
				if (queued.Count == 0)
					return;
				work = new List<KeyValuePair<Action, float>>(queued);
				queued.Clear();
			}
			foreach (var item in work)
			{
				if (item.Value > 0)
				{
					RunLater(item.Key, item.Value);
					continue;
				}
				try
				{
					item.Key();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		private void OnApplicationPause(bool paused)
		{
			TimeUtil.ApplicationPaused(paused);
		}

		private void OnApplicationQuit()
		{
			TimeUtil.ApplicationPaused(true);
		}

		private IEnumerator RunAfterDelay(Receipt receipt, float delay, Action action, IEnumerator routine)
		{
			if (delay > 0)
				yield return new WaitForSeconds(delay);
			else
				yield return null;
			if (receipt.Cancelled)
				yield break;
			receipt.Cancelled = true;
			if (action != null)
				action();
			else
				StartCoroutine(routine);
		}
	}
}
