/*
 * Wraps a timestamp as a serializable key whose equality, operators and hash all come only from
 * that timestamp. Two keys with the same time are therefore interchangeable in dictionaries and
 * sets.
 */
using System;

namespace Rebar.Sauron.TeamPlay {
	[Serializable]
	public struct TournamentNotificationKey : IEquatable<TournamentNotificationKey> {
		/// <summary>
		/// Internal, so only this assembly can create keys or read their timestamp; other code can
		/// only compare and hash them.
		/// </summary>
		internal DateTime Timestamp;

		internal TournamentNotificationKey(DateTime timestamp) {
			Timestamp = timestamp;
		}

		public override bool Equals(object obj) {
			return obj is TournamentNotificationKey ? Equals((TournamentNotificationKey)obj) : false;
		}

		public bool Equals(TournamentNotificationKey other) {
			return Timestamp == other.Timestamp;
		}

		public override int GetHashCode() {
			return Timestamp.GetHashCode();
		}

		public override string ToString() {
			return string.Format("[TournamentNotificationKey: {0}]", Timestamp);
		}

		public static bool operator ==(TournamentNotificationKey a, TournamentNotificationKey b) {
			return a.Timestamp == b.Timestamp;
		}

		public static bool operator !=(TournamentNotificationKey a, TournamentNotificationKey b) {
			return !(a == b);
		}
	}
}
