using System;
using System.Collections.Generic;

namespace Rebar.Util
{
	/// <summary>
	/// The clocks the analytics code stamps with: elapsed real time (milliseconds since the
	/// system started, never set back) and the device clock, plus the server's clock as learned
	/// from server responses, kept per source.
	/// </summary>
	public class TimeManager
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly TimeManager instance = new TimeManager();

		/// <summary>Server time minus elapsed real time, by source key.</summary>
		private readonly Dictionary<string, long> serverOffsets = new Dictionary<string, long>();

		public static TimeManager Instance { get { return instance; } }

		public static long GetElapsedRealtime()
		{
			return Environment.TickCount64;
		}

		/// <summary>Milliseconds since 1970 (UTC) by the device clock.</summary>
		public static long CurrentTimeMillis()
		{
			return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
		}

		/// <summary>Records that the server's clock read serverTimeMillis at elapsed real time receivedElapsedRealtime.</summary>
		public void SetReceivedTimestampFromServer(long serverTimeMillis, long receivedElapsedRealtime, string key)
		{
			lock (serverOffsets)
			{
				serverOffsets[key] = serverTimeMillis - receivedElapsedRealtime;
			}
		}

		/// <summary>
		/// Turns an elapsed-real-time stamp into server time when the key's server clock is known,
		/// otherwise into device time, counting back from currentElapsedRealtime (the elapsed real
		/// time now). Other stamps and null are returned as they are.
		/// </summary>
		public Timestamp ConvertAnyTimestamp(Timestamp timestamp, long currentElapsedRealtime, string key)
		{
			if (timestamp == null || timestamp.TimeType != TimestampType.ElapsedRealtime)
				return timestamp;
			long elapsed = timestamp.ElapsedRealtimeTimestamp;
			long offset;
			bool known;
			lock (serverOffsets)
			{
				known = serverOffsets.TryGetValue(key, out offset);
			}
			if (known)
				return new Timestamp(TimestampType.ServerTime, elapsed + offset, elapsed);
			return new Timestamp(TimestampType.ClientTime, CurrentTimeMillis() - (currentElapsedRealtime - elapsed), elapsed);
		}
	}
}
