using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// Component on a message's object in the inbox: tells the inbox when it shows and goes, and
	/// runs the message's action.
	/// </summary>
	public class InboxMessageDisplayer : MonoBehaviour
	{
		private InboxDisplayer inbox;

		public InboxMessage Message { get; private set; }

		public void SetInboxMessage(InboxMessage message)
		{
			Message = message;
		}

		public void DisplayInInbox(InboxDisplayer inboxDisplayer)
		{
			inbox = inboxDisplayer;
			inbox.MessageDisplayed(this);
		}

		/// <summary>Takes the message out of the inbox and destroys its object.</summary>
		public void DismissMessage()
		{
			if (inbox != null) {
				InboxDisplayer oldInbox = inbox;
				inbox = null;
				oldInbox.MessageHidden(this);
			}
			Destroy(gameObject);
		}

		/// <summary>Button handler: runs the message's action, if it has one.</summary>
		public void PerformAction()
		{
			if (Message != null && !string.IsNullOrEmpty(Message.AppAction))
				AdvertisingEvents.Instance.ActivateAdvertisingAction(Message, Message.AppAction);
		}
	}
}
