/*
 * Wraps an alert dialog as a queueable message. The queue sets Queue and calls Show to open the
 * dialog and Hide to close it, and the dialog's callback reports the result back to the queue. The
 * text properties can no longer be changed once Queue is set.
 */
using System;
using Rebar;

public class DialogMessage : IQueueableMessage
{
	string message;
	string title;
	string yes;
	string no;

	Dialog dialog;

	public DialogMessage(string message, string title = "Alert", string yes = "Yes", string no = "No", string messageID = null)
	{
		this.message = message;
		this.title = title;
		this.yes = yes;
		this.no = no;
		
		if (messageID == null)
		{
			// Without an explicit ID, the title and message are joined, so "Alert" and "Hi" give
			// the ID "AlertHi".
			ID = title + message;
		}
		else
		{
			ID = messageID;
		}
	}

	bool IQueueableMessage.UsesNewUI
	{
		get
		{
			return false;
		}
	}

	void IQueueableMessage.Show()
	{
		dialog = Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, Yes, No, DialogDismissed);
	}

	void IQueueableMessage.Hide()
	{
		if (dialog != null)
		{
			Dialog oldDialog = dialog;
			// The field is cleared before dismissing, so if Dismiss invokes DialogDismissed, the
			// identity check there fails and the queue is not notified a second time.
			dialog = null;
			if (!oldDialog.Dismissed)
			{
				oldDialog.Dismiss();
			}
		}
	}

	public string ID { get; private set; }
	public IQueueableMessageDisplayer Queue { get; set; }

	public string Message
	{
		get { return message; }
		set { ThrowIfQueued(); message = value; }
	}

	public string Title
	{
		get { return title; }
		set { ThrowIfQueued(); title = value; }
	}

	public string Yes
	{
		get { return yes; }
		set { ThrowIfQueued(); yes = value; }
	}

	public string No
	{
		get { return no; }
		set { ThrowIfQueued(); no = value; }
	}

	void ThrowIfQueued()
	{
		if (Queue != null)
		{
			throw new InvalidOperationException("Message already queued");
		}
	}

	void DialogDismissed(Dialog closedDialog, Dialog.Result result)
	{
		if (dialog == closedDialog)
		{
			Queue.MessageDismissed(this, result);
			dialog = null;
		}
	}
}
