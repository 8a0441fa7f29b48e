using System;
using GalsaVio.Components.SNTP;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// The game's idea of "now": the device clock corrected by an SNTP server once one has
	/// answered (HasServerTime), plus a manual TimeOffset (set from the design console). Also
	/// conversions to and from Unix time, and how long the app has been in use.
	/// </summary>
	public static class TimeUtil
	{
		/// <summary>Posted (on the main thread) when the server time arrives.</summary>
		public const string ServerTimeReceivedNotification = "CSServerTimeReceivedNotification";

		private const string TotalSessionTimeKey = "TimeUtilTotalSessionMillis";

		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly object lockObject = new object();

		private static SNTPClient sntpClient;
		private static TimeSpan serverOffset;
		private static bool hasServerTime;

		private static long sessionStart = TimeManager.GetElapsedRealtime();
		private static long accruedUntil = sessionStart;
		private static bool paused;
		private static long storedTotalMillis = -1;

		/// <summary>The servers asked for the accurate time; the host sets them (none is named in the code, so this machine by default).</summary>
		public static RemoteSNTPServer[] TimeServers = { new RemoteSNTPServer("localhost") };

		/// <summary>A manual adjustment added to every BestGuessCurrentDateTime.</summary>
		public static TimeSpan TimeOffset { get; set; }

		public static bool HasServerTime
		{
			get { lock (lockObject) { return hasServerTime; } }
		}

		/// <summary>The current time in UTC: server-corrected when known, plus TimeOffset.</summary>
		public static DateTime BestGuessCurrentDateTime
		{
			get
			{
				TimeSpan correction;
				lock (lockObject)
				{
					correction = hasServerTime ? serverOffset : TimeSpan.Zero;
				}
				return DateTime.UtcNow + correction + TimeOffset;
			}
		}

		/// <summary>BestGuessCurrentDateTime in the device's local time zone.</summary>
		public static DateTime CurrentDate
		{
			get { return BestGuessCurrentDateTime.ToLocalTime(); }
		}

		/// <summary>
		/// Starts asking the time servers in the background, unless the time is already known or
		/// being asked for. Until an answer comes the device clock is used.
		/// </summary>
		public static void NeedAccurateTime()
		{
			// The answer arrives on a pool thread and is posted through ThreadingUtil, which must
			// therefore exist before then (it is created on the thread that first asks for it).
			ThreadingUtil threading = ThreadingUtil.Instance;
			SNTPClient client;
			lock (lockObject)
			{
				if (hasServerTime || sntpClient != null)
					return;
				client = sntpClient = new SNTPClient(TimeServers);
			}
			client.QueryServerCompleted += ServerQueried;
			client.QueryServerAsync();
		}

		private static void ServerQueried(object sender, QueryServerCompletedEventArgs e)
		{
			lock (lockObject)
			{
				sntpClient = null;
				if (!e.Succeeded)
				{
					Debug.LogWarning("Accurate time unavailable, using the device clock: " + e.ErrorData.ErrorText);
					return;
				}
				serverOffset = e.Data.LocalClockOffset;
				hasServerTime = true;
			}
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(ServerTimeReceivedNotification, null);
		}

		/// <summary>Seconds since 1970-01-01 UTC; a local-kind time is converted to UTC first.</summary>
		public static double ToSecondsSince1970(this DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Local)
				dateTime = dateTime.ToUniversalTime();
			return (dateTime.Ticks - Epoch.Ticks) / (double)TimeSpan.TicksPerSecond;
		}

		public static DateTime ConvertSecondsSince1970ToDateTime(double seconds)
		{
			return Epoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond));
		}

		public static DateTime ConvertMillisecondsSince1970ToDateTime(long milliseconds)
		{
			return Epoch.AddTicks(milliseconds * TimeSpan.TicksPerMillisecond);
		}

		/// <summary>Milliseconds the app has been in the foreground since it started or last resumed.</summary>
		public static long AppCurrentSessionTime
		{
			get
			{
				lock (lockObject)
				{
					return paused ? 0 : TimeManager.GetElapsedRealtime() - sessionStart;
				}
			}
		}

		/// <summary>Milliseconds the app has been in the foreground over all sessions; kept in PlayerPrefs.</summary>
		public static long AppTotalSessionTime
		{
			get
			{
				lock (lockObject)
				{
					return AccrueSessionTime();
				}
			}
		}

		/// <summary>Called by ThreadingUtil when the app is paused, resumed or quits.</summary>
		internal static void ApplicationPaused(bool pause)
		{
			lock (lockObject)
			{
				if (pause)
				{
					AccrueSessionTime();
					paused = true;
				}
				else if (paused)
				{
					paused = false;
					sessionStart = accruedUntil = TimeManager.GetElapsedRealtime();
				}
			}
		}

		private static long AccrueSessionTime()
		{
			if (storedTotalMillis < 0)
			{
				long stored;
				storedTotalMillis = long.TryParse(PlayerPrefs.GetString(TotalSessionTimeKey, "0"), out stored) ? stored : 0;
			}
			if (!paused)
			{
				long now = TimeManager.GetElapsedRealtime();
				storedTotalMillis += now - accruedUntil;
				accruedUntil = now;
				PlayerPrefs.SetString(TotalSessionTimeKey, storedTotalMillis.ToString());
			}
			return storedTotalMillis;
		}
	}
}
