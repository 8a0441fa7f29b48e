using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Schedules and cancels the device's local notifications through the app's Java bridge, and
	/// keeps the list of those scheduled since the last cancel.
	/// </summary>
	public static class LocalNotificationManager
	{
		private const string BridgeClass = "com.valdarel.unityjavabridge.LocalNotifications";
		private const string LogKey = "LocalNotificationLogging";

		private static readonly List<LocalNotification> scheduled = new List<LocalNotification>();

		/// <summary>Whether scheduling and cancelling is logged; kept in PlayerPrefs.</summary>
		public static bool LogNotifications
		{
			get { return PlayerPrefs.GetInt(LogKey, 0) != 0; }
			set { PlayerPrefs.SetInt(LogKey, value ? 1 : 0); }
		}

		public static IList<LocalNotification> ScheduledNotifications
		{
			get { return scheduled.AsReadOnly(); }
		}

		public static void ScheduleLocalNotification(LocalNotification notification)
		{
			if (notification == null)
				throw new ArgumentNullException("notification");
			CallBridge("schedule", notification.ToJSON());
			scheduled.Add(notification);
			if (LogNotifications)
				Debug.Log("Scheduled local notification " + notification);
		}

		/// <summary>Cancels every notification not yet delivered.</summary>
		public static void CancelAllLocalNotifications()
		{
			CallBridge("cancelAll");
			scheduled.Clear();
			if (LogNotifications)
				Debug.Log("Cancelled all local notifications");
		}

		/// <summary>Removes delivered notifications from the notification tray.</summary>
		public static void ClearLocalNotifications()
		{
			CallBridge("clearDelivered");
			if (LogNotifications)
				Debug.Log("Cleared delivered local notifications");
		}

		private static void CallBridge(string method, params object[] args)
		{
			using (var bridge = new AndroidJavaClass(BridgeClass))
			{
				bridge.CallStatic(method, args);
			}
		}
	}
}
