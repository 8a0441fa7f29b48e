/**
 * ScenePrefabMessage.cs
 * Postpones loading a message until the message's turn comes up to display.
 * 
 * @module Rebar
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rebar;
using Rebar.Util;

/**
 * Prepares a custom prefab (not necessarily a dialog) for display as part of a message queue message.
 * 
 * The prepared message must implement a component that's an IQueueableMessage.
 * 
 * @module Rebar
 */
public class ScenePrefabMessage: IQueueableMessage, IQueueableMessageDisplayer
{
	private string PrefabName;
	private string DialogID;
	private Action<GameObject> ConfigureCallback;
	
	private IQueueableMessage loadedMessage;
	/// <summary>
	/// Counts Hide calls made before the load finishes; the next load consumes one of them and
	/// skips showing.
	/// </summary>
	private int hiddenCount = 0;
	
	/**
	 * Create a new dialog message.
	 * 
	 * @param prefabName The name of the prefab to load. This will be passed to a PrefabLoader. Scene prefab loaders are supported.
	 * @param configureCallback This is the function that will be called when the prefab is loaded. The loaded gameObject will be provided to the function. This callback is made on the main thread before the dialog is asked to appear.
	 */
	public ScenePrefabMessage(string prefabName, Action<GameObject> configureCallback)
	{
		this.PrefabName = prefabName;
		this.DialogID = prefabName;
		this.ConfigureCallback = configureCallback;
	}
	
	/**
	 * Create a new dialog message with an alternate, unique dialog ID. You may want to create multiple instances of this dialog, and because MessageQueues only ever create one instance of a single ScenePrefabMessage, these should be given an ID other than the prefab name. When you need to remove a dialog from a queue, it uses the ID to determine which dialog to find and remove.
	 * 
	 * @param prefabName The name of the prefab to load. This will be passed to a PrefabLoader. Scene prefab loaders are supported.
	 * @param dialogID This ID string is a unique identifier for all dialogs presented on the screen at once. It can be the same name as the prefab, but often that doesn't make sense in cases where the prefab is instanced more than once at a time.
	 * @param configureCallback This is the function that will be called when the prefab is loaded. The loaded gameObject will be provided to the function. This callback is made on the main thread before the dialog is asked to appear.
	 */
	public ScenePrefabMessage(string prefabName, string dialogID, Action<GameObject> configureCallback)
	{
		this.PrefabName = prefabName;
		this.DialogID = dialogID;
		this.ConfigureCallback = configureCallback;
	}
	
	void IQueueableMessage.Show()
	{
		if(loadedMessage == null)
		{
			PrefabLoader.Load(PrefabName, delegate(GameObject gameObject) {
				gameObject = GameObject.Instantiate(gameObject) as GameObject;

				if(gameObject != null)
				{
					// Looked up by interface type, since the component implementing
					// IQueueableMessage can be any class.
					loadedMessage = gameObject.GetComponent(typeof(IQueueableMessage)) as IQueueableMessage;
				}
				
				if(loadedMessage == null)
				{
					Debug.LogWarning("No component on the loaded gameObject implements IQueueableMessage");
					return;
				}
				
				// Always parented to the old UI root; UsesNewUI is false for this message type.
				gameObject.transform.SetParent(MessageQueue.DialogRoot.transform);
				
				if(ConfigureCallback != null)
				{
					ConfigureCallback(gameObject);
				}
				
				// This wrapper becomes the inner message's displayer, so its dismissals pass
				// through MessageDismissed below.
				loadedMessage.Queue = this;
				
				if(hiddenCount > 0)
				{
					hiddenCount--;
					((IQueueableMessage)this).Hide();
				}
				else
				{
					loadedMessage.Show();
				}
			}, false);
		}
		else
		{
			loadedMessage.Show();
		}
	}
	
	void IQueueableMessage.Hide()
	{
		if(loadedMessage != null)
		{
			loadedMessage.Hide();
		}
		else
		{
			hiddenCount++;
		}
	}

	string IQueueableMessage.ID
	{
		get {
			return this.DialogID;
		}
	}
	
	IQueueableMessageDisplayer IQueueableMessage.Queue { get; set; }
	
	bool IQueueableMessage.UsesNewUI {
		get {
			return false;
		}
	}

	void IQueueableMessageDisplayer.MessageDismissed(IQueueableMessage closedMessage, Dialog.Result result, Dictionary<string, object> userInfo)
	{
		// Reports that come from anything other than the current inner message are ignored.
		if(closedMessage == loadedMessage)
		{
			loadedMessage = null;
			((IQueueableMessage)this).Queue.MessageDismissed(this, result, userInfo);
		}
	}
	
	public IQueueableMessage LoadedMessage
	{
		get {
			return this.loadedMessage;
		}
	}
}
