/*
 * Models tournament leaderboard entries. An abstract Score holds a value, name and tournament; a
 * player score adds ranks and social network IDs, and a clan score adds a rank. Score lists group
 * an array of scores with the local player's own entry. Each score decides whether it belongs to
 * the local player, and player scores can load their player or clan through the session's
 * factories.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay {

	public abstract class Score : SessionObject {
		public Score(TeamPlaySession session) : base(session) { }

		public Int64 Value { get; internal set; }
		public virtual string Name { get; internal set; }
		public Tournament Tournament { get; internal set; }

		public abstract bool IsLocalPlayerScore { get; }
	}

	public class PlayerScore : Score {
		public PlayerScore(TeamPlaySession session) : base(session) { }

		public ulong PlayerID { get; internal set; }
		public ulong ClanID { get; internal set; }
		public int ClanRank { get; internal set; }
		public int ClanRankChange { get; internal set; }
		public int OverallRank { get; internal set; }
		public int OverallRankChange { get; internal set; }
		public int FriendRank { get; internal set; }
		public int FriendRankChange { get; internal set; }

		public bool DisplaySocialImage { get; internal set; }

		/// <summary>
		/// For the local player the name comes from Session.LocalPlayer, so it follows that object
		/// rather than the stored score name.
		/// </summary>
		public override string Name {
			get {
				return IsLocalPlayerScore ? Session.LocalPlayer.Name : base.Name;
			}
		}

		#region Social Network

		/// <summary>
		/// Social network handling matches Player: the dictionary is created on the first set, and
		/// the first ID flagged as main becomes MainSocialNetwork.
		/// </summary>
		public SocialNetwork? MainSocialNetwork { get; internal set; }

		internal Dictionary<SocialNetwork, string> SocialNetworkIDs;
		public bool HasSocialNetwork(SocialNetwork network) {
			return SocialNetworkIDs != null && SocialNetworkIDs.ContainsKey(network);
		}
		public ICollection<KeyValuePair<SocialNetwork, string>> GetSocialNetworkIDs() {
			if (SocialNetworkIDs == null) {
				return new List<KeyValuePair<SocialNetwork, string>>();
			} else {
				return SocialNetworkIDs;
			}
		}
		public string GetSocialNetworkID(SocialNetwork network) {
			return HasSocialNetwork(network) ? SocialNetworkIDs[network] : null;
		}
		internal void SetSocialNetworkID(SocialNetwork network, string id, bool isMain) {
			if (SocialNetworkIDs == null) {
				SocialNetworkIDs = new Dictionary<SocialNetwork, string>();
			}
			if (isMain && !MainSocialNetwork.HasValue) {
				MainSocialNetwork = network;
			}
			SocialNetworkIDs[network] = id;
		}

		#endregion

		public DateTime LastOnlineDate { get; internal set; }

		internal string ScoreData { get; set; }

		#region Foreign ID Fetching

		/// <summary>
		/// Requires Tournament and its schedule to be set, because their IDs form the fetch hint
		/// passed to the player factory.
		/// </summary>
		public void GetPlayer(TeamPlayCallback<Player> callback) {
			Session.PlayerFactory.Get(PlayerID, TeamPlaySession.NoTimeRequirement,
				new PlayerFetchContext(Tournament.TournamentSchedule.TournamentScheduleID, Tournament.TournamentID),
				callback);
		}

		public void GetClan(TeamPlayCallback<Clan> callback) {
			Session.ClanFactory.Get(ClanID, TeamPlaySession.NoTimeRequirement, null, callback);
		}

		#endregion

		public override bool IsLocalPlayerScore {
			get { return PlayerID == Session.LocalPlayer.PlayerID; }
		}
	}

	public class ClanScore : Score {

		public ClanScore(TeamPlaySession session) : base(session) { }

		public ulong ClanID { get; internal set; }
		public int Rank { get; internal set; }
		public int RankChange { get; internal set; }

		/// <summary>
		/// A clan score belongs to the local player when its clan ID equals the tournament's
		/// PlayerClanID.
		/// </summary>
		public override bool IsLocalPlayerScore {
			get { return ClanID == Tournament.PlayerClanID; }
		}
	}

	public class ScoreList : SessionObject {
		public ScoreList(TeamPlaySession session) : base(session) { }

		public Tournament Tournament { get; internal set; }
		public UInt64 ClanID { get; internal set; }
	}

	public class ScoreList<T> : ScoreList where T : Score {
		public ScoreList(TeamPlaySession session) : base(session) { }

		/// <summary>
		/// The local player's own score, held in its own property alongside Scores.
		/// </summary>
		public T PlayerScore { get; internal set; }
		public T[] Scores { get; internal set; }
	}
}
