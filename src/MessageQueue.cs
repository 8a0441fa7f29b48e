/**
 * MessageQueue.cs
 * A singleton for manging message displaying. The MessageQueue will put off displaying messages until the app UI is loaded. After it has been set, it will asynchronously load message prefabs and display them once they have been loaded.
 * 
 * @module Rebar
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rebar;
using Rebar.Util;

/**
 * A queue for messages to be displayed one at a time.
 * 
 * The idea is to have various message queues with different priorities. Messages in higher priority queues will be displayed first. For example, a queue may be created that directly relates to actions in the game. This queue would have a low priority. Another queue may be created for system messages. This queue will have a higher priority and should be used to display messages to the user about errors, the state of the app, notifications of incoming content, and purchase options.
 * 
 * The queue will only display messages that have a to-be-determined UI root object to attach them to. This is to allow the messages to show up in the mixed scene UI, or in a scene UI dynamically. Scene UI's used to implement a "sibling" property on the queue as the key for showing/hiding the queue, but we've replaced that with this paradigm.
 * 
 * The queues deliver callbacks to the caller once the message is removed from the queue. This gives the caller the chance to copy any information it needs from the dialog before it gets destroyed. Returning from the callback will result in the dialog being destroyed (and thus the associated GameObject).
 */
public class MessageQueue: IQueueableMessageDisplayer {
	/// <summary>
	/// Higher Priority values are shown first; queues with equal priority keep insertion order, so
	/// a later queue goes after earlier ones.
	/// </summary>
	public const int GameMessagePriority = 0;
	public const int SystemMessagePriority = 100;

	public const string HasQueuedMessagesChangedNotification = "MessageQueueHasMessagesChanged";
	public const string StartedNotification = "MessageQueueStarted";
	public const string WillDisplayMessageNotification = "MessageQueueWillDisplayMessage";
	public const string DidDisplayMessageNotification = "MessageQueueDidDisplayMessage";
	public const string DidDismissMessageNotification = "MessageQueueDidDismissMessage";
	public const string SuspendedNotification = "MessageQueueSuspended";

	public const string MessageKey = "message";
	
	// The MessageQueue that is used for displaying game messages (that originate from the game).
	// Game messages should be things that relate to the user's interactions with the game itself.
	public static MessageQueue GameMessages;
	
	// The MessageQueue that is used for displaying system messages (not supplied by the game).
	// System messages should be things like errors, purchase offerings, or important notifications.
	public static MessageQueue SystemMessages;

	/// <summary>
	/// Shared by all queues, since only one message across every queue is on screen at a time.
	/// </summary>
	private static QueuedMessage currentMessage;

	private static GameObject dialogRoot;
	private static RectTransform newUIDialogRoot;

	/// <summary>
	/// True while this queue sits in activeMessageQueues, so it is inserted only once.
	/// </summary>
	private bool queued = false;
	private bool disabled = false;
	/// <summary>
	/// Kept sorted by descending Priority; GetNextMessage drops queues from it once they are empty.
	/// </summary>
	private static List<MessageQueue> activeMessageQueues = new List<MessageQueue>();
	
	public delegate void MessageCallback(MessageResult result);
	
	public struct MessageResult
	{
		public readonly IQueueableMessage Message;
		public readonly Dialog.Result Result;
		public readonly Dictionary<string, object> UserInfo;
		
		public MessageResult(IQueueableMessage message, Dialog.Result result, Dictionary<string, object> userInfo)
		{
			this.Message = message;
			this.Result = result;
			this.UserInfo = userInfo;
		}
	}
	
	private class QueuedMessage
	{
		public readonly IQueueableMessage Message;
		public bool CallbackDelivered  = false;
		public readonly MessageCallback Callback;
		
		public QueuedMessage(IQueueableMessage message, MessageCallback callback)
		{
			this.Message = message;
			this.Callback = callback;
		}
	}
	
	private List<QueuedMessage> messages = new List<QueuedMessage>();
	
	/// <summary>
	/// Only queues at or below GameMessagePriority get ClearOnGameReload, so a save reload or
	/// conflict scene wipes game messages and leaves system messages.
	/// </summary>
	static MessageQueue()
	{
		GameMessages = new MessageQueue(GameMessagePriority);
		SystemMessages = new MessageQueue(SystemMessagePriority);
		
		NotificationCenter.DefaultCenter.AddObserver(ClearGameMessages, "SaveManagerDataWillReload", null, false);
		NotificationCenter.DefaultCenter.AddObserver(ClearGameMessages, "SaveManagerConflictSceneWillDisplay", null, false);
	}

	public MessageQueue(int queuePriority)
	{
		this.Priority = queuePriority;
		this.ClearOnGameReload = queuePriority <= GameMessagePriority;
	}

	public static GameObject DialogRoot
	{
		get {
			return dialogRoot;
		}
	}

	public static RectTransform NewUIDialogRoot
	{
		get {
			return newUIDialogRoot;
		}
	}
	
	/// <summary>
	/// Both roots must be set together or cleared together. A null root suspends display: the
	/// current message is hidden but stays current, and it is shown again when a root comes back.
	/// </summary>
	public static void SetDialogRoot(GameObject oldUIValue, RectTransform newUIValue)
	{
		// Throws if exactly one of the two is null.
		if ((oldUIValue == null) != (newUIValue == null))
		{
			throw new ArgumentNullException ("(oldUIValue == null) must be the same as (newUIValue == null)");
		}

		if(dialogRoot != oldUIValue || newUIDialogRoot != newUIValue)
		{
			bool oldValue = dialogRoot != null;

			if(currentMessage != null && dialogRoot != null)
			{
				currentMessage.Message.Hide();
			}
			
			dialogRoot = oldUIValue;
			newUIDialogRoot = newUIValue;

			if(dialogRoot != null && currentMessage != null)
			{
				QueuedMessage originalMessage = currentMessage;

				// This probably came back after being suspended, re-show it.
				currentMessage.Message.Show();

				// Show can dismiss synchronously, and that re-enters UpdateDisplayedMessage and
				// changes currentMessage, so nothing more should be done to the stale message.
				if(currentMessage != originalMessage)
				{
					// The message we just showed was immediately dismissed, stop this whole mess.
					return;
				}
				
				// Disable the "other" UI while showing the newly active UI
				SetOtherInputEnabled(currentMessage.Message, false);
				
				((MessageQueue)currentMessage.Message.Queue).Notify(MessageQueue.DidDisplayMessageNotification, new Dictionary<string, object> {
					{MessageKey, currentMessage.Message}
				});
			}

			// Started fires only on a change from no root to a root; Suspended fires whenever the
			// root is cleared while a message is current.
			if(currentMessage != null && oldUIValue == null)
			{
				((MessageQueue)currentMessage.Message.Queue).Notify(MessageQueue.SuspendedNotification, null);
			}
			else if(currentMessage != null && oldUIValue != null && oldValue == false)
			{
				((MessageQueue)currentMessage.Message.Queue).Notify(MessageQueue.StartedNotification, null);
			}
		}
	}

	/// <summary>
	/// A message blocks input to the opposite UI layer, so old-UI dialogs lock new-UI input and the
	/// reverse.
	/// </summary>
	private static void SetOtherInputEnabled(IQueueableMessage message, bool enabled)
	{
		// Disable the "other" UI while showing the newly active UI
		if(message.UsesNewUI)
		{
			MixedUIUtil.OldInputEnabled = enabled;
		}
		else
		{
			MixedUIUtil.NewInputEnabled = enabled;
		}
	}

	public static MessageQueue ActiveQueue {
		get {
			if(MessageQueue.currentMessage != null)
			{
				return (MessageQueue)MessageQueue.currentMessage.Message.Queue;
			}
			
			return null;
		}
	}

	public int Priority { get; private set; }

	public bool HasQueuedMessages { get { return messages.Count > 0; } }

	public bool ShowingMessage
	{
		get {
			// Is false while suspended with no dialog root, even when this queue owns the current
			// message.
			return currentMessage != null && dialogRoot != null && currentMessage.Message.Queue == this;
		}
	}

	public bool ClearOnGameReload { get; set; }

	public bool Disabled
	{
		get {
			return disabled;
		}
		set {
			if(disabled != value)
			{
				disabled = value;
				UpdateDisplayedMessage();
			}
		}
	}

	private void Notify(string notificationName, Dictionary<string, object> userInfo = null)
	{
		NotificationCenter.DefaultCenter.PostNotification(notificationName, this, userInfo);
	}

	/// <summary>
	/// Clearing delivers Destroyed callbacks, and after that the display is re-evaluated.
	/// </summary>
	private static void ClearGameMessages(Notification note)
	{
		foreach(MessageQueue queue in new List<MessageQueue>(activeMessageQueues))
		{
			if(queue.ClearOnGameReload)
			{
				queue.Clear();
			}
		}
		
		UpdateDisplayedMessage();
	}

	/**
	 * Queues a message for display.
	 * 
	 * @param message The queueable message to display.
	 * @param callback The callback to deliver for the message being dismissed.
	 */
	public void QueueMessage(IQueueableMessage message, MessageCallback callback = null)
	{
		// Just this once, cross threads for NGUI, as an exception
		if( !ThreadingUtil.Instance.IsMainThread )
		{
			ThreadingUtil.Instance.RunOnUnityMainThread( () => QueueMessage( message, callback ), 0f );
			return;
		}
		
		// Appending goes through InsertMessage, so marshalling to the main thread and activation
		// happen in one place.
		this.InsertMessage(messages.Count, message, callback);
	}
	
	/// <summary>
	/// index follows List.Insert rules; a value of 0 puts the message ahead of the one currently
	/// shown, which then gets replaced on the next update.
	/// </summary>
	public void InsertMessage(int index, IQueueableMessage message, MessageCallback callback = null)
	{
		// Just this once, cross threads for NGUI, as an exception
		if( !ThreadingUtil.Instance.IsMainThread )
		{
			ThreadingUtil.Instance.RunOnUnityMainThread( () => InsertMessage( index, message, callback ), 0f );
			return;
		}
		
		// The message keeps its owning queue so that dismissal and notifications are routed back
		// here.
		message.Queue = this;
		messages.Insert(index, new QueuedMessage(message, callback));
		
		if(!queued)
		{
			queued = true;
			Notify(HasQueuedMessagesChangedNotification);
			QueueMessageQueue(this);
		}
		
		UpdateDisplayedMessage();
	}

	/**
	 * Removes a message from the queue and dismissed it if it is currently being displayed.
	 * 
	 * @param message The message to remove from the queue. This code will search for the message using the IQueueableMessage.ID string.
	 * @param result The callback result value to send for the message. Defaults to Dismissed.
	 * @param userInfo The optional user info to put on the callback result.
	 */
	public void Remove(IQueueableMessage message, Dialog.Result result = Dialog.Result.Dismissed, Dictionary<string, object> userInfo = null)
	{
		// Just this once, cross threads for NGUI, as an exception
		if( !ThreadingUtil.Instance.IsMainThread )
		{
			ThreadingUtil.Instance.RunOnUnityMainThread( () => Remove( message, result, userInfo ), 0f );
			return;
		}
		
		// Matching is by ID and not by reference, so two messages that share an ID cannot be told
		// apart and the first match is removed.
		int messageIndex = messages.FindIndex(delegate(QueuedMessage qMessage) {return qMessage.Message.ID == message.ID;});
		if(messageIndex == -1)
		{
			// There's no such message in the queue.
			return;
		}
		
		QueuedMessage queuedMessage = messages[messageIndex];
		messages.RemoveAt(messageIndex);
		
		// The callback runs after removal, so a callback that queues more messages sees this one
		// already gone.
		if(!queuedMessage.CallbackDelivered)
		{
			// Just before we remove the message from the queue, notify the callback. This allows the callback to copy values out of the message view.
			queuedMessage.CallbackDelivered = true;
			if(queuedMessage.Callback != null)
			{
				queuedMessage.Callback(new MessageResult(queuedMessage.Message, result, userInfo));
			}
		}

		// Messages usually come with assets, which we want the user to see go away right away
		Resources.UnloadUnusedAssets();

		UpdateDisplayedMessage();
	}

	/**
	 * Clears all messages from the queue.
	 */
	public void Clear()
	{
		// Callbacks are gathered first and messages cleared before any of them run, so a callback
		// cannot change the list while it is being enumerated.
		if(messages.Count > 0)
		{
			List<QueuedMessage> messagesWaitingForCallback = new List<QueuedMessage>();
			
			// Deliver callbacks to each message as they are being cleared out.
			foreach(QueuedMessage queuedMessage in messages)
			{
				if(!queuedMessage.CallbackDelivered && queuedMessage.Callback != null)
				{
					messagesWaitingForCallback.Add(queuedMessage);
				}
			}
			
			messages.Clear();
			
			foreach(QueuedMessage queuedMessage in messagesWaitingForCallback)
			{
				queuedMessage.CallbackDelivered = true;
				queuedMessage.Callback(new MessageResult(queuedMessage.Message, Dialog.Result.Destroyed, null));
			}
			
			// Anything a callback queued during the clear is thrown away without its own callback.
			if(messages.Count > 0)
			{
				Debug.LogError("Messages added while clearing the queue. These messages will not receive callbacks.");
				messages.Clear();
			}

			UpdateDisplayedMessage();
		}
	}

	// Update body

	private static bool updating = false;
	private static bool needsAnotherUpdate = false;
	/// <summary>
	/// Reentrancy guard: a call made during an update, for example from Show, Hide or a
	/// notification handler, only sets needsAnotherUpdate, and the outer loop runs again until
	/// nothing is pending.
	/// </summary>
	private static void UpdateDisplayedMessage()
	{
		needsAnotherUpdate = true;
		if(!updating)
		{
			updating = true;
			while(needsAnotherUpdate)
			{
				// Reset this to false now, the loop consumes requests to update, any outstanding requests while in the loop are directed
				// here to prevent recursive calls, and isntead request another spin of this loop
				needsAnotherUpdate = false;

				MessageQueue startingQueue = currentMessage != null ? (MessageQueue)currentMessage.Message.Queue : null;
				QueuedMessage newCurrentMessageCandidate = GetNextMessage();
				MessageQueue newActiveQueue = newCurrentMessageCandidate != null ? (MessageQueue)newCurrentMessageCandidate.Message.Queue : null;
				
				if(newCurrentMessageCandidate != currentMessage)
				{
					if(currentMessage != null)
					{
						currentMessage.Message.Hide();
						
						// Re-enable the "other" UI now that the current, active UI is done
						SetOtherInputEnabled(currentMessage.Message, true);
						
						startingQueue.Notify(DidDismissMessageNotification, new Dictionary<string, object> {
							{MessageKey, currentMessage.Message}
						});
					}
					
					// WillDisplay handlers may queue more messages, so the next message is looked
					// up again until the candidate stops changing, with a notification for each
					// candidate along the way.
					QueuedMessage messageToSearch = newCurrentMessageCandidate;
					do
					{
						// We must notify all queues in the chain, not just the one that has the message; notifications are generally used to show/hide onscreen UI, but the queue itself can be independent
						// We are sending out the last possible additional notification which allows the receipient to know what the current top notification is for the last queue
						newCurrentMessageCandidate = messageToSearch;
						newActiveQueue = newCurrentMessageCandidate != null ? (MessageQueue)newCurrentMessageCandidate.Message.Queue : null;
						if (newActiveQueue != null)
							newActiveQueue.Notify(WillDisplayMessageNotification, new Dictionary<string, object> {
								{MessageKey, newCurrentMessageCandidate.Message}
						});
						
						messageToSearch = GetNextMessage();
						
					} while (messageToSearch != newCurrentMessageCandidate);
					
					// We want the message we are about to display to be the current message, that way notifications recieved including the above 'WillDisplayMessageNotification' lets the reciver clearly know what change is happening
					currentMessage = newCurrentMessageCandidate;
					
					// Queue-level Started and Suspended fire only when ownership moves between
					// queues and a dialog root exists.
					if(startingQueue != newActiveQueue && dialogRoot != null)
					{
						if(startingQueue != null)
						{
							startingQueue.Notify(SuspendedNotification);
						}
						if(newActiveQueue != null)
						{
							newActiveQueue.Notify(StartedNotification);
						}
					}
					
					// Without a dialog root the message becomes current but is not shown;
					// SetDialogRoot shows it later.
					if(newCurrentMessageCandidate != null && dialogRoot != null)
					{
						newCurrentMessageCandidate.Message.Show();
						
						// Disable the "other" UI while showing the newly active UI
						SetOtherInputEnabled(currentMessage.Message, false);
						
						((MessageQueue)newCurrentMessageCandidate.Message.Queue).Notify(DidDisplayMessageNotification, new Dictionary<string, object> {
							{MessageKey, newCurrentMessageCandidate.Message}
						});
					}
				}
			} // while(needsAnotherUpdate)
			updating = false;
		}
	}
	
	/// <summary>
	/// Prunes empty queues as a side effect and skips disabled ones. Returns the head of the first
	/// enabled queue that has messages, or null when there is none.
	/// </summary>
	private static QueuedMessage GetNextMessage()
	{
		int queueIndex = 0;
		while(activeMessageQueues.Count > queueIndex)
		{
			if(activeMessageQueues[queueIndex].messages.Count == 0)
			{
				MessageQueue deactivatedQueue = activeMessageQueues[queueIndex];
				
				activeMessageQueues.RemoveAt(queueIndex);
				deactivatedQueue.queued = false;

				// still fire this message, but less blockey, there seems to be problems with the UI layer handling notifications quickly during these kinds of backet brigade type tasks
				ThreadingUtil.Instance.RunLater( () => {
					if(deactivatedQueue.messages.Count == 0)
					{
						deactivatedQueue.Notify(HasQueuedMessagesChangedNotification);
					}
				}, 0f);
			}
			else if(activeMessageQueues[queueIndex].Disabled)
			{
				queueIndex++;
			}
			else
			{
				break;
			}
		}
		
		if(activeMessageQueues.Count > queueIndex)
		{
			return activeMessageQueues[queueIndex].messages[0];
		}
		
		return null;
	}
	
	/// <summary>
	/// Inserts before the first queue with strictly lower priority. For example, with existing
	/// priorities [100, 0], a new queue of 50 goes to index 1.
	/// </summary>
	private static void QueueMessageQueue(MessageQueue messageQueue)
	{
		int queueCount = activeMessageQueues.Count;
		int insertionIndex = queueCount;
		int priority = messageQueue.Priority;
		for(int index = 0; index < queueCount; index++)
		{
			MessageQueue queue = activeMessageQueues[index];
			if(queue.Priority < priority)
			{
				insertionIndex = index;
				break;
			}
		}
		
		activeMessageQueues.Insert(insertionIndex, messageQueue);
		
		UpdateDisplayedMessage();
	}

	public void MessageDismissed(IQueueableMessage closedMessage, Dialog.Result result, Dictionary<string, object> userInfo = null)
	{
		this.Remove(closedMessage, result, userInfo);
	}
}
