using System.Collections.Generic;
using System.IO;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// The inbox: the message list from the Sauron server, kept on disk with the IDs of the
	/// messages already read. Posts MessagesReloadedNotification (sender: this manager) whenever a
	/// list has been loaded.
	/// </summary>
	public class InboxManager : ContentListDownloader<InboxMessage>
	{
		public const string MessagesReloadedNotification = "InboxManagerMessagesReloaded";
		private const string ReadKey = "read";
		private readonly string InboxURL = "https://" + Sauron.HostName + "/inbox";

		private static InboxManager instance;
		public static InboxManager Instance { get { return instance ?? (instance = new InboxManager()); } }

		private readonly HashSet<int> readIDs = new HashSet<int>();
		private bool checking;

		private InboxManager()
		{
			LoadContentListFromDisk();
		}

		/// <summary>Asks the server for the current messages, unless a request is already running.</summary>
		public void CheckForMailNow()
		{
			if (checking)
				return;
			checking = true;
			ThreadingUtil.Instance.RunLater(DoDownload(float.PositiveInfinity));
		}

		/// <summary>The messages whose condition holds, in server order.</summary>
		public List<InboxMessage> GetAvailableMessages()
		{
			var available = new List<InboxMessage>();
			if (ContentList != null) {
				foreach (InboxMessage message in ContentList) {
					if (message.IsAvailable)
						available.Add(message);
				}
			}
			return available;
		}

		public int CountUnreadMessages()
		{
			int unread = 0;
			foreach (InboxMessage message in GetAvailableMessages()) {
				if (!message.IsRead)
					unread++;
			}
			return unread;
		}

		internal bool IsRead(int messageID)
		{
			return readIDs.Contains(messageID);
		}

		internal void SetRead(int messageID, bool read)
		{
			if (read ? readIDs.Add(messageID) : readIDs.Remove(messageID))
				SaveContentList();
		}

		protected override void WriteCustomJSONData(JSONObject sourceObject)
		{
			var ids = new List<string>();
			foreach (int id in readIDs)
				ids.Add(id.ToString());
			sourceObject[ReadKey] = new JSONValue(string.Join(",", ids.ToArray()));
		}

		/// <summary>A server list carries no read IDs, so the ones known here stay.</summary>
		protected override void ContentLoadComplete(JSONObject sourceObject, bool downloaded)
		{
			checking = false;
			if (sourceObject.ContainsKey(ReadKey)) {
				foreach (string id in sourceObject.GetString(ReadKey).Split(',')) {
					int messageID;
					if (int.TryParse(id, out messageID))
						readIDs.Add(messageID);
				}
			}
			NotificationCenter.DefaultCenter.PostNotification(MessagesReloadedNotification, this);
		}

		protected override void DownloadCanceled(string error)
		{
			checking = false;
			UnityEngine.Debug.Log("Inbox not refreshed: " + error);
		}

		protected override InboxMessage GenerateContent(JSONObject obj, out string error)
		{
			return InboxMessage.GenerateMessage(obj, out error);
		}

		protected override string GetContentRequestURL()
		{
			return InboxURL;
		}

		protected override string GetContentTag()
		{
			return "messages";
		}

		protected override string GetContentPath()
		{
			return Path.Combine(Path.Combine(ApplicationUtils.PersistentDataPath, "Inbox"), "messages.json");
		}
	}
}
