using System;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// A system alert with a title, a message and buttons, shown by the app's Java bridge. The
	/// bridge reports the pressed button back by sending OnButtonClicked to the listener object.
	/// A dialog the bridge cannot show counts as dismissed, which answers with the last button
	/// (the cancel or "Continue" choice; for a single-button dialog, that button), so nothing
	/// waits for an answer that cannot come.
	/// </summary>
	public class NativeDialog
	{
		private const string BridgeClass = "com.valdarel.unityjavabridge.NativeDialog";
		private const string ListenerName = "NativeDialogListener";

		private static NativeDialog pending;
		private Action<NativeDialog> callback;

		public NativeDialog(string title, string message, params string[] buttons)
		{
			Title = title;
			Message = message;
			Buttons = buttons ?? new string[0];
			ButtonIndex = -1;
		}

		public string Title { get; private set; }
		public string Message { get; private set; }
		public string[] Buttons { get; private set; }

		/// <summary>The index in Buttons of the button that closed the dialog; -1 until then.</summary>
		public int ButtonIndex { get; private set; }

		public static void Show(string title, string message, string[] buttons, Action<int> callback)
		{
			new NativeDialog(title, message, buttons).Show(dialog => {
				if (callback != null)
					callback(dialog.ButtonIndex);
			});
		}

		public void Show(Action<NativeDialog> callback)
		{
			this.callback = callback;
			var listener = GameObject.Find(ListenerName);
			if (listener == null)
			{
				listener = new GameObject(ListenerName);
				listener.AddComponent<Listener>();
				UnityEngine.Object.DontDestroyOnLoad(listener);
			}
			bool shown;
			using (var bridge = new AndroidJavaClass(BridgeClass))
			{
				shown = bridge.CallStatic<bool>("show", Title, Message, Buttons, ListenerName, "OnButtonClicked");
			}
			if (shown)
				pending = this;
			else
				Answer(Buttons.Length - 1);
		}

		private void Answer(int buttonIndex)
		{
			ButtonIndex = buttonIndex;
			if (callback != null)
				callback(this);
		}

		/// <summary>Receives the bridge's answer, the pressed button's index as text.</summary>
		private class Listener : MonoBehaviour
		{
			private void OnButtonClicked(string index)
			{
				NativeDialog dialog = pending;
				pending = null;
				int buttonIndex;
				if (dialog != null)
					dialog.Answer(int.TryParse(index, out buttonIndex) ? buttonIndex : dialog.Buttons.Length - 1);
			}
		}
	}
}
