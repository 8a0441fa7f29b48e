using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// A message of the inbox list. Its look comes from its remote bundle when it has one;
	/// otherwise a placeholder shows the title. AppAction is an advertising action such as
	/// "OpenURL:..." run from the message.
	/// </summary>
	public class InboxMessage : ContentListItem
	{
		private readonly Conditional conditional;

		private InboxMessage(JSONObject obj) : base(obj)
		{
			ID = (int)obj.GetNumber("messageID");
			Title = obj.ContainsKey("title") ? obj.GetString("title") : string.Empty;
			AppAction = obj.ContainsKey("action") ? obj.GetString("action") : null;
			MessageHeight = obj.ContainsKey("height") ? (float)obj.GetNumber("height") : 0f;
			conditional = new Conditional(obj);
		}

		public static InboxMessage GenerateMessage(JSONObject obj, out string error)
		{
			error = null;
			if (obj == null)
				return null;
			if (!obj.ContainsKey("messageID")) {
				error = "No message ID";
				return null;
			}
			return new InboxMessage(obj);
		}

		public string Title { get; private set; }
		public string AppAction { get; private set; }
		/// <summary>Height of the message in the inbox; 0 means the displayer's own size.</summary>
		public float MessageHeight { get; private set; }

		/// <summary>Whether the player has seen the message; kept by the InboxManager across runs.</summary>
		public bool IsRead {
			get { return InboxManager.Instance.IsRead(ID); }
			set { InboxManager.Instance.SetRead(ID, value); }
		}

		internal bool IsAvailable { get { return conditional.Evaluate(); } }

		public override JSONObject ToJSON(JSONObject obj = null)
		{
			obj = base.ToJSON(obj);
			obj = conditional.ToJSON(obj);
			obj["messageID"] = new JSONValue(ID);
			obj["title"] = new JSONValue(Title);
			if (AppAction != null)
				obj["action"] = new JSONValue(AppAction);
			obj["height"] = new JSONValue(MessageHeight);
			return obj;
		}
	}
}
