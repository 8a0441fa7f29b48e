/*
 * Opens the inbox through a private message queue and keeps an unread-count badge up to date.
 * OpenInbox queues this component, and the queue then calls Show, which instantiates the inbox
 * prefab, and Hide, which destroys it. Update watches the created inbox and reports a dismissal to
 * the queue once that inbox has been destroyed. Inbox reload notifications and enabling the object
 * both refresh the badge.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Ui;
using UnityEngine;

public class InboxOpener : MonoBehaviour, IQueueableMessage
{
	public GameObject InboxPrefab;
	public GameObject InboxParent;
	public GameObject UnreadMessageCounter;
	public TextBox UnreadMessageDisplay;
	GameObject CreatedInbox;
	InboxDisplayer VisibleInbox;

	bool IQueueableMessage.UsesNewUI
	{
		get
		{
			return false;
		}
	}

	MessageQueue MyQueue;

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(InboxMessagesLoaded, "InboxManagerMessagesReloaded", InboxManager.Instance);
		NotificationCenter.DefaultCenter.AddObserver(ContactPressed, "InboxDisplayerContactPressed");
		MyQueue = new MessageQueue(99);
	}

	void OnEnable()
	{
		RefreshInboxDisplay();
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	public void OpenInbox()
	{
		OpenInbox("MainMenu");
	}

	public void OpenInbox(string source)
	{
		SendMessage("InboxOpened");
		MyQueue.QueueMessage(this);

		AnalyticsEvents.InboxOpened(source);
	}

	public void Show()
	{
		// Unity's overloaded bool is false once this component is destroyed, so the queue is told
		// the message was destroyed instead of showing anything.
		if (!(this))
		{
			Queue.MessageDismissed(this, Dialog.Result.Destroyed, null);
			return;
		}

		CreatedInbox = Instantiate(InboxPrefab);
		CreatedInbox.transform.SetParent(InboxParent.transform);

		VisibleInbox = CreatedInbox.GetComponent<InboxDisplayer>();

		// Allow some frames for inbox display to load properly.
		ThreadingUtil.Instance.RunLater(RefreshInboxDisplay, 0);
	}

	void RefreshInboxDisplay()
	{
		int NumUnreadMessages = InboxManager.Instance.CountUnreadMessages();
		if (NumUnreadMessages > 0)
		{
			UnreadMessageDisplay.Text = NumUnreadMessages.ToString();
			UnreadMessageCounter.SetActive(true);
		}
		else
		{
			UnreadMessageCounter.SetActive(false);
		}
	}

	void Update()
	{
		if (gameObject.activeInHierarchy)
		{
			if (MyQueue != null && MyQueue.ShowingMessage)
			{
				// Once the displayed inbox has destroyed itself, Unity's null check makes this
				// true, and the queue is told the message was dismissed.
				if (!VisibleInbox)
				{
					MyQueue.MessageDismissed(this, Dialog.Result.Dismissed);
					VisibleInbox = null;
				}
			}
		}
	}

	public void Hide()
	{
		Destroy(CreatedInbox);
	}

	public string ID
	{
		get { return "inbox"; }
	}

	void InboxMessagesLoaded(Notification note)
	{
		RefreshInboxDisplay();
	}

	void ContactPressed(Notification note)
	{
		// The current save game is serialized to a string, encoded as UTF-8 bytes and sent to the
		// server.
		string saveData = TelratraSaveManager.Instance.SaveDataToString(TelratraSaveManager.Instance.CurrentSaveGame);

		byte[] ToSend = System.Text.Encoding.UTF8.GetBytes(saveData);

		GameDataTransfer.Instance.TransferToServer(ToSend, false, false, false);
	}

	public IQueueableMessageDisplayer Queue { get; set; }
}
