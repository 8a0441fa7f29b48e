namespace Rebar.Util
{
	/// <summary>Which clock a Timestamp's TimestampMillis is read from.</summary>
	public enum TimestampType
	{
		/// <summary>Only written for a missing timestamp; no Timestamp carries it.</summary>
		None = 0,
		/// <summary>Milliseconds since 1970 by the device clock.</summary>
		ClientTime = 1,
		/// <summary>Milliseconds since 1970 by the server's clock.</summary>
		ServerTime = 2,
		/// <summary>Milliseconds of TimeManager.GetElapsedRealtime.</summary>
		ElapsedRealtime = 3,
	}

	/// <summary>
	/// A point in time on one of three clocks. Events are stamped with elapsed real time, which
	/// never jumps, and TimeManager.ConvertAnyTimestamp turns that into server or device time
	/// when they are written.
	/// </summary>
	public class Timestamp
	{
		public Timestamp(TimestampType timeType, long timestampMillis, long elapsedRealtimeTimestamp = 0)
		{
			TimeType = timeType;
			TimestampMillis = timestampMillis;
			ElapsedRealtimeTimestamp = elapsedRealtimeTimestamp;
		}

		public TimestampType TimeType { get; private set; }

		/// <summary>The time on the clock named by TimeType.</summary>
		public long TimestampMillis { get; private set; }

		/// <summary>The elapsed real time the stamp was taken at; 0 when unknown (as after reading it back).</summary>
		public long ElapsedRealtimeTimestamp { get; private set; }

		public static Timestamp NewElapsedRealtimeTimestamp()
		{
			long now = TimeManager.GetElapsedRealtime();
			return new Timestamp(TimestampType.ElapsedRealtime, now, now);
		}

		/// <summary>
		/// A check value built only from what a stream keeps of the timestamp (whole seconds and
		/// type), so a written timestamp and the one read back check the same.
		/// </summary>
		public long Check()
		{
			return (TimestampMillis / 1000) * 3 + (int)TimeType;
		}

		public override bool Equals(object obj)
		{
			var other = obj as Timestamp;
			return other != null && TimeType == other.TimeType && TimestampMillis == other.TimestampMillis
				&& ElapsedRealtimeTimestamp == other.ElapsedRealtimeTimestamp;
		}

		public override int GetHashCode()
		{
			return TimestampMillis.GetHashCode() ^ ((int)TimeType << 24) ^ ElapsedRealtimeTimestamp.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("[Timestamp: {0} {1} (elapsed {2})]", TimeType, TimestampMillis, ElapsedRealtimeTimestamp);
		}
	}
}
