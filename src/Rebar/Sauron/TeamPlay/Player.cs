/*
 * Holds one player's profile, social network IDs, trophy counts and per-tournament clan IDs as a
 * session object. Profile JSON is parsed lazily, and the parsed copy is cleared whenever the raw
 * text changes. GetClan resolves the player's clan for a tournament, fetching the profile first
 * when the clan ID isn't known, then loads the clan through the session's clan factory.
 */
using System;
using System.Collections.Generic;

using Rebar.Util;

namespace Rebar.Sauron.TeamPlay {
	public class Player : SessionObject {
		public Player(TeamPlaySession session, UInt64 playerID) : base(session) {
			PlayerID = playerID;
		}

		private string rawProfileData;
		private Dictionary<string, object> parsedProfileData;

		public UInt64 PlayerID { get; internal set; }
		public string RawProfileData {
			get { return rawProfileData; }
			internal set {
				// Dropping the parsed copy makes ProfileData reparse the new text on its next
				// access.
				parsedProfileData = null;
				rawProfileData = value;
			}
		}

		public Dictionary<string, object> ProfileData {
			get {
				// If the text doesn't parse, this stays null and parsing is retried on every
				// access.
				if (parsedProfileData == null) {
					var json = JSONObject.Parse(RawProfileData);
					if (json != null) {
						parsedProfileData = json.ToDictionary();
					}
				}
				return parsedProfileData;
			}
		}

		public string Name { get; internal set; }
		public bool DisplaySocialImage { get; set; }

		internal Dictionary<SocialNetwork, string> SocialNetworkIDs;
		public bool HasSocialNetwork(SocialNetwork network) {
			return SocialNetworkIDs != null && SocialNetworkIDs.ContainsKey(network);
		}

		public SocialNetwork? MainSocialNetwork { get; internal set; }
		public int SocialNetworkIDCount {
			get { return SocialNetworkIDs == null ? 0 : SocialNetworkIDs.Count; }
		}
		/// <summary>
		/// Returns the live dictionary rather than a copy, or an empty list when no ID has been
		/// set.
		/// </summary>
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
			// Only the first network flagged as main is kept; later main flags are ignored.
			if (isMain && !MainSocialNetwork.HasValue) {
				MainSocialNetwork = network;
			}
			SocialNetworkIDs[network] = id;
		}

		public long CheaterType { get; internal set; }

		public DateTime LastOnlineDate { get; internal set; }
		public int ClanWinTrophies { get; internal set; }

		public void IncrementClanWinTrophies() {
			ClanWinTrophies++;
		}

		public int OverallMVPTrophies { get; internal set; }

		public void IncrementOverallMVPTrophies() {
			OverallMVPTrophies++;
		}

		public int ClanMVPTrophies { get; internal set; }

		public void IncrementClanMVPTrophies() {
			ClanMVPTrophies++;
		}

		public int TournamentsParticipated { get; internal set; }

		#region Clan

		private Dictionary<long, UInt64> tournamentToClanMap = new Dictionary<long, UInt64>();

		internal void SetClanID(long tournament, UInt64 clanID) {
			tournamentToClanMap[tournament] = clanID;
		}

		#region Clan Fetching

		public void GetClan(long tournament, TeamPlayCallback<Player, Clan> callback) {
			UInt64 clanID;
			// On a miss the profile is requested for this tournament, and the clan ID is read from
			// the returned player. If that fails, the callback gets an error response with no
			// values that carries the profile response's headers, time and error.
			if (!tournamentToClanMap.TryGetValue(tournament, out clanID)) {
				Session.GetPlayerProfile(PlayerID, null, null, 0L, tournament, string.Empty, 
					(response, player) => {
						if (player == null || !player.tournamentToClanMap.TryGetValue(tournament, out clanID)) {
							if (callback != null) {
								var errorResponse = new Response<Player, Clan>(null, null, response.Headers,
									response.ResponseTime, response.Error);
								callback(errorResponse, null, null);
							}
						} else {
							player.FetchClan(clanID, callback);
						}
					});
			} else {
				FetchClan(clanID, callback);
			}
		}

		/// <summary>
		/// The callback gets a null response together with this player and whatever clan the
		/// factory returned; the clan fetch's own response is not passed on.
		/// </summary>
		private void FetchClan(UInt64 clanID, TeamPlayCallback<Player, Clan> callback) {
			Session.ClanFactory.Get(clanID, TeamPlaySession.NoTimeRequirement, null, (response, clan) => {
				if (callback != null) {
					callback(null, this, clan);
				}
			});
		}

		#endregion

		#endregion
	}
}
