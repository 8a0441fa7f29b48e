using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// Component on a message's object in the inbox: tells the inbox when it shows and goes.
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
	}
}
