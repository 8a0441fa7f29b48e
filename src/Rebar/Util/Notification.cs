using System.Collections.Generic;

namespace Rebar.Util
{
	/// <summary>
	/// What a NotificationCenter delivers: the notification's name, the object that posted it
	/// (observers may filter on it) and optional extra data.
	/// </summary>
	public class Notification
	{
		public Notification(string name, object sender, IDictionary<string, object> userInfo = null)
		{
			Name = name;
			Sender = sender;
			UserInfo = userInfo;
		}

		public string Name { get; private set; }

		public object Sender { get; private set; }

		/// <summary>May be null when the poster sent no extra data.</summary>
		public IDictionary<string, object> UserInfo { get; private set; }

		public override string ToString()
		{
			return string.Format("[Notification: Name={0}, Sender={1}]", Name, Sender);
		}
	}
}
