/*
 * Holds one app session's ID, timestamps, length and app config, and moves them to and from binary
 * streams in three layouts chosen by two flags, with forSessionManager taking priority. Write
 * converts timestamps through TimeManager and returns them in a three-slot array of start, latest
 * and end, and Read returns the values it read in the same shape. Check takes such an array and
 * mixes it with the ID and length into one number. NewAppSessionID and getTotalSessionMillis
 * derive IDs and running lengths from the clock.
 */
#pragma warning disable 1591  // disable warnings for missing XML comments
using Rebar.Util;
namespace Rebar.Analytics {
	public class Session {
		private static long sessionIDEpoch = 1356069600; // Dec. 21, 2012
		public long AppSessionID { get; set; }
		public Timestamp StartTime { get; set; }
		public Timestamp LatestTime { get; set; }
		public Timestamp EndTime { get; set; }
		public int LengthInMillis { get; set; }
		public long AppConfigID { get; set; }
		public long ResumedTimestamp { get; set; }
		public AppInstance AppInstance { get; private set; }

		public Session(AppInstance appInstance) {
			this.AppInstance = appInstance;
		}

		/// <summary>
		/// Copies field by field; AppInstance and the timestamps are shared references, not cloned.
		/// </summary>
		public Session(Session other)
			: this(other.AppInstance) {
			AppSessionID = other.AppSessionID;
			StartTime = other.StartTime;
			LatestTime = other.LatestTime;
			EndTime = other.EndTime;
			LengthInMillis = other.LengthInMillis;
			AppConfigID = other.AppConfigID;
			ResumedTimestamp = other.ResumedTimestamp;
			AppInstance = other.AppInstance;
		}

		/// <summary>
		/// Keeps this session's start and latest times and takes the end time, app config and
		/// length from other only where those are set; e.g. other.LengthInMillis 0 keeps this
		/// session's length.
		/// </summary>
		public Session CopyAndMergeAfterSessionStarted(Session other) {
			Session copy = new Session(this);
			if (other.EndTime != null) {
				copy.EndTime = other.EndTime;
			}
			if (other.AppConfigID != 0) {
				copy.AppConfigID = other.AppConfigID;
			}
			if (other.LengthInMillis != 0) {
				copy.LengthInMillis = other.LengthInMillis;
			}
			return copy;
		}

		/// <summary>
		/// The session ID is not read from the stream: the caller reads it first and passes it in,
		/// while Write puts it at the front.
		/// </summary>
		public object Read(long theAppSessionID, ExtendedDataInputStream input, bool forSessionManager, bool forContinuedSession) {
			if (forSessionManager) {
				this.AppSessionID = theAppSessionID;
				StartTime = input.ReadTimestamp();
				LatestTime = input.ReadTimestamp();
				EndTime = input.ReadTimestamp();
				LengthInMillis = (int)input.ReadUnsignedInt();
				AppInstance = new AppInstance();
				AppInstance.Read(input);
				return new object[] { this.StartTime, this.LatestTime, this.EndTime };
			} else if (forContinuedSession) {
				this.AppSessionID = theAppSessionID;
				// A zero app config ID leaves the current AppConfigID in place.
				long appConfigID = input.ReadUnsignedInt();
				if (appConfigID != 0) {
					this.AppConfigID = appConfigID;
				}
				this.EndTime = input.ReadTimestamp();
				AppInstance = new AppInstance();
				AppInstance.Read(input);
				return new object[] { null, null, this.EndTime };
			} else {
				// for sending a session
				this.AppSessionID = theAppSessionID;
				long appConfigID = input.ReadUnsignedInt();
				if (appConfigID != 0) {
					this.AppConfigID = appConfigID;
				}
				StartTime = input.ReadTimestamp();
				EndTime = input.ReadTimestamp();
				AppInstance = new AppInstance();
				AppInstance.Read(input);
				return new object[] { StartTime, null, EndTime };
			}
		}

		public object Write(ExtendedDataOutputStream output, long currentTimestamp, bool forSessionManager, bool forContinuedSession, bool includeAppInstance) {
			TimeManager timeManager = TimeManager.Instance;
			if (forSessionManager) {
				Timestamp correctedStartTime = timeManager.ConvertAnyTimestamp(StartTime, currentTimestamp, "analytics");
				Timestamp correctedLatestTime = timeManager.ConvertAnyTimestamp(LatestTime, currentTimestamp, "analytics");
				Timestamp correctedEndTime = timeManager.ConvertAnyTimestamp(EndTime, currentTimestamp, "analytics");
				output.WriteUnsignedInt(this.AppSessionID);
				output.WriteTimestamp(correctedStartTime);
				output.WriteTimestamp(correctedLatestTime);
				output.WriteTimestamp(correctedEndTime);
				output.WriteUnsignedInt(LengthInMillis);
				// Read on this layout always expects an AppInstance next.
				if (includeAppInstance) {
					AppInstance.Write(output, true);
				}
				return new object[] { correctedStartTime, correctedLatestTime, correctedEndTime };
			}
			else if (forContinuedSession) {
				// This layout holds only the ID, the app config ID and the end time, so Read
				// returns null start and latest slots.
				output.WriteUnsignedInt(this.AppSessionID);
				output.WriteUnsignedInt(AppConfigID);
				Timestamp correctedEndTime = timeManager.ConvertAnyTimestamp(EndTime, currentTimestamp, "analytics");
				output.WriteTimestamp(correctedEndTime);
				if (includeAppInstance) {
					AppInstance.Write(output, true);
				}
				return new object[] { null, null, correctedEndTime };
			} else {
				// for sending a session
				output.WriteUnsignedInt(this.AppSessionID);
				output.WriteUnsignedInt(AppConfigID);
				Timestamp correctedStartTime = timeManager.ConvertAnyTimestamp(StartTime, currentTimestamp, "analytics");
				Timestamp correctedEndTime = timeManager.ConvertAnyTimestamp(EndTime, currentTimestamp, "analytics");
				output.WriteTimestamp(correctedStartTime);
				output.WriteTimestamp(correctedEndTime);
				if (includeAppInstance) {
					AppInstance.Write(output, true);
				}
				return new object[] { correctedStartTime, null, correctedEndTime };
			}
		}

		/// <summary>
		/// Example: ID 30, three null timestamps and length 26 give 10 + 123 + 223 + 456 + 0 = 812;
		/// the sum is cast to int before being returned as long.
		/// </summary>
		public long Check(object checkInfo) {
			object[] array = (object[])checkInfo;
			Timestamp startTime = (Timestamp)array[0];
			Timestamp latestTime = (Timestamp)array[1];
			Timestamp endTime = (Timestamp)array[2];
			return (int)((AppSessionID / 3) +
				((startTime != null) ? startTime.Check() / 2 : 123) +
				((latestTime != null) ? latestTime.Check() / 4 : 223) +
				((endTime != null) ? endTime.Check() / 4 : 456) +
				(LengthInMillis % 13));
		}

		/// <summary>
		/// AppInstance is not part of the comparison.
		/// </summary>
		public override bool Equals(object other) {
			if (other is Session) {
				Session otherSession = (Session)other;
				return AppSessionID == otherSession.AppSessionID &&
					LengthInMillis == otherSession.LengthInMillis &&
					AppConfigID == otherSession.AppConfigID &&
					ResumedTimestamp == otherSession.ResumedTimestamp &&
					ObjectUtil.IsEqual(StartTime, otherSession.StartTime) &&
					ObjectUtil.IsEqual(LatestTime, otherSession.LatestTime) &&
					ObjectUtil.IsEqual(EndTime, otherSession.EndTime);
			}
			return false;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return "Session: " + this.AppSessionID + " - " + this.StartTime +" - "+ this.EndTime +" - "+ this.LatestTime + " - " + this.LengthInMillis + " - " + this.AppConfigID;
		}

		/// <summary>
		/// Counts seconds from the sessionIDEpoch constant; e.g. 100 seconds after it gives ID 100.
		/// </summary>
		public static long NewAppSessionID() {
			long nowSeconds = TimeManager.CurrentTimeMillis() / 1000;

			long appSessionID = nowSeconds - sessionIDEpoch;
			if (appSessionID <= 0) {
				// Only happens when the session ID epoch is ahead of the client's clock.
				appSessionID = nowSeconds;
			}
			
			return appSessionID;
		}

		/// <summary>
		/// Adds the time since the last resume to the stored length: LengthInMillis 5000, resumed
		/// at elapsed 20000 and now 23000 gives 8000.
		/// </summary>
		public int getTotalSessionMillis(){
			if (ResumedTimestamp == 0) {
				return LengthInMillis;
			}
			return LengthInMillis + (int) (TimeManager.GetElapsedRealtime() - ResumedTimestamp);
		}
	}
}
