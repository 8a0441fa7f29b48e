using UnityEngine;
using System;
using Rebar.Util;

/**
 * Loads and prepares a prefab from a Unity scene for display when it is next to show its message.
 * 
 * This will check the MessageQueue to get the current DialogRoot and next message as needed from the root GameObject for a Unity scene UI, or it will get the message queue's dialog root for a mixed UI.
 * 
 * The message queue provides this information.
 * 
 * @module Rebar
 */
public class ScenePrefabDialogMessage : IQueueableMessage
{
	/// <summary>
	/// Also used as the message ID, so two queued dialogs built from the same prefab would collide
	/// on Remove.
	/// </summary>
	private string PrefabName;
	private Action<GameObject> ConfigureCallback;
	
	private Dialog loadedDialog;
	/// <summary>
	/// Counts Hide calls that arrive while the prefab is still loading, so the dialog is dismissed
	/// as soon as it loads.
	/// </summary>
	private int hiddenCount = 0;
	private bool newUI = false;
	
	/**
	 * Create a new dialog message.
	 * 
	 * @param prefabName The name of the prefab to load. This will be passed to a PrefabLoader. Scene prefab loaders are supported.
	 * @param configureCallback This is the function that will be called when the prefab is loaded. The loaded gameObject will be provided to the function. This callback is made on the main thread before the dialog is asked to appear.
	 * @param useNewUI Whether this message should be shown in the new 2D ui layer
	 */
	public ScenePrefabDialogMessage(string prefabName, Action<GameObject> configureCallback = null, bool useNewUI = false)
	{
		this.PrefabName = prefabName;
		this.ConfigureCallback = configureCallback;
		this.newUI = useNewUI;
	}
	
	void IQueueableMessage.Show()
	{
		PrefabLoader.Load(PrefabName, delegate(GameObject gameObject) {
			// The callback parameter is the prefab asset; from here on it refers to the new
			// instance.
			gameObject = GameObject.Instantiate(gameObject) as GameObject;
			if (newUI)
				gameObject.transform.SetParent(MessageQueue.NewUIDialogRoot, false);
			else
				gameObject.transform.SetParent(MessageQueue.DialogRoot.transform);
			
			if(ConfigureCallback != null)
			{
				ConfigureCallback(gameObject);
			}
			
			loadedDialog = gameObject.GetComponent<Dialog>();
			// Set after ConfigureCallback, so the dismissal route is attached even if
			// configuration replaces Callback.
			loadedDialog.Callback = DismissedCallback;
			
			if(hiddenCount > 0)
			{
				hiddenCount--;
				((IQueueableMessage)this).Hide();
			}
		}, false);
	}
	
	void IQueueableMessage.Hide()
	{
		if(loadedDialog != null)
		{
			// The callback is detached first, so dismissing on a hide does not report a dismissal
			// and remove the message from its queue.
			loadedDialog.Callback = null;
			loadedDialog.Dismiss();
			loadedDialog = null;
		}
		else
		{
			hiddenCount++;
		}
	}
	
	string IQueueableMessage.ID
	{
		get {
			return PrefabName;
		}
	}
	
	bool IQueueableMessage.UsesNewUI {
		get {
			return newUI;
		}
	}
	
	public IQueueableMessageDisplayer Queue { get; set; }
	
	private void DismissedCallback(Dialog dialog, Dialog.Result result)
	{
		// Clearing before notifying the queue means a Hide caused by the removal finds no dialog
		// and does not dismiss it twice.
		loadedDialog.Callback = null;
		loadedDialog = null;

		Queue.MessageDismissed(this, result, null);
	}

}
