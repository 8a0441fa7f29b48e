/*
 * Client for a tournament ("Team Play") service: it logs in or registers the local player, edits
 * profiles, joins tournaments, submits scores and fetches tournaments, rankings and profiles.
 * Every public or internal request method hands APICall a writer lambda for its request body and a
 * parser lambda for its response bytes. APICallCoroutine wraps that body in a header, a gzip
 * stream and a salted SHA1 hash, then posts it and feeds the decompressed reply to the parser. The
 * parsers share the ParsePlayerProfile, ParseTournamentSchedules and rankings helpers, which write
 * into objects cached by the factories. The LocalPlayer they keep up to date is reused by later
 * calls for their player ID and key.
 */
namespace Rebar.Sauron.TeamPlay
{
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Security.Cryptography;

	using ICSharpCode.SharpZipLib.GZip;

	using Rebar.Analytics;
	using Rebar.Util;
	using Rebar.Sauron.Util;

	/// <summary>
	/// Holds one app's connection settings, its factories and the local player. Most write calls
	/// require LocalPlayer.RegistrationState to be ExistingPlayer, which only a successful login,
	/// checkRegistered or register response sets.
	/// </summary>
	public class TeamPlaySession
	{
		/// <summary>
		/// Prefix that each API name is appended to in order to form the request URL; chosen once
		/// in the constructor.
		/// </summary>
		private string TeamPlayURLBase {get;set;}

		/// <summary>
		/// Non-empty app identifier, checked in the constructor and written into every request
		/// header.
		/// </summary>
		public string AppID {get;private set;}
		/// <summary>
		/// Sent as the first byte of every compressed request body, so switching it changes which
		/// server data later calls see.
		/// </summary>
		public bool UseTestDatabase
		{
			get {return this.useTestDatabase;}
			set
			{
				// Only a real change clears the player; setting the same value keeps the current
				// local player and its cached state.
				if (this.useTestDatabase != value)
				{
					this.useTestDatabase = value;
					// Reset the local player so that it will be re-fetched from the (new) database
					this.localPlayer = null;
					this.PlayerFactory.ResetLocalPlayer();
				}
			}
		}
		
		/// <summary>
		/// If set, Team Play will not talk to the server.
		/// </summary>
		public static bool Disabled { get {return disabled;} set { disabled = value; } }
		
		/// <summary>
		/// Starts a login. A player ID of 0 takes the checkRegistered path, where the server finds
		/// the player from the key alone. Any other ID first installs a cached or new LocalPlayer
		/// with that ID and key, then sends a login request with the notification key's timestamp.
		/// Both paths report through the callback as a Response&lt;LocalPlayer&gt;.
		/// </summary>
		public void Login( string playerKey, ulong playerID, TournamentNotificationKey notificationKey, TeamPlayCallback<LocalPlayer> callback )
		{
			if( playerID == 0 ) // Don't know ID yet; the server will figure it out based on the player key
			{
				CheckRegistered( playerKey, callback );
			}
			else // We have a reasonable sounding ID; proceed with form
			{
				LocalPlayer = this.PlayerFactory.GetCachedOrCreateNewLocalPlayer( playerID );
				localPlayer.PlayerKey = playerKey;
				Login( playerID, playerKey, notificationKey.Timestamp, callback );
			}
		}
		
		/// <summary>
		/// Lazily created: reading it before any login builds a LocalPlayer with ID 0, so callers
		/// always get a non-null object.
		/// </summary>
		public LocalPlayer LocalPlayer
		{
			get
			{
				if (this.localPlayer == null)
				{
					// This is bad; we shouldn't get a local player with an ID of 0.  Check the calling code...
					this.LocalPlayer = this.PlayerFactory.GetCachedOrCreateNewLocalPlayer(0);
				}
				return this.localPlayer;
			}
			private set
			{
				this.localPlayer = value;
			}
		}
		
		/// <summary>
		/// Earliest LastUpdate over all cached tournament schedules, used as the login timestamp.
		/// With no schedules the loop never runs and the key carries DateTime.MaxValue. Example:
		/// schedules updated at 10:00 and 09:30 give a key of 09:30.
		/// </summary>
		public TournamentNotificationKey TournamentNotificationKey
		{
			get
			{
				DateTime earliestUpdate = DateTime.MaxValue;
				foreach (TournamentSchedule schedule in this.TournamentScheduleFactory.AllTournamentSchedules)
				{
					DateTime lastUpdate = schedule.LastUpdate;
					earliestUpdate = earliestUpdate < lastUpdate ? earliestUpdate : lastUpdate;
				}
				return new TournamentNotificationKey( earliestUpdate );
			}
		}
		
		/// <summary>
		/// Asks each cached schedule to fetch its current tournaments again, discarding the
		/// results, so the refresh only updates cached objects.
		/// </summary>
		public void RefreshAllTournaments()
		{
			foreach (TournamentSchedule schedule in this.TournamentScheduleFactory.AllTournamentSchedules)
			{
				// The cast picks the overload that takes a single-result callback; null means no
				// callback is run when the fetch finishes.
				schedule.GetCurrentTournaments((TeamPlayCallback<Tournament[]>)null);
			}
		}

#region Factories
		/// <summary>
		/// Caches used by the parsers so that repeated responses update the same Clan, Player,
		/// Tournament and ScoreList objects instead of making new ones.
		/// </summary>
		public IClanFactory ClanFactory { get; set; }
		public IPlayerFactory PlayerFactory {get;set;}
		public ITournamentFactory TournamentFactory {get;set;}
		public ITournamentScheduleFactory TournamentScheduleFactory {get;set;}
		internal ScoreListFactory<PlayerScore> PlayerScoreListFactory {get;set;}
		internal ScoreListFactory<ClanScore> ClanScoreListFactory {get;set;}
#endregion
		
		/// <summary>
		/// Sends only the player key. The response can carry a player profile, which becomes the
		/// LocalPlayer, and tournament schedules. A PlayerNotFound error marks the local player as
		/// NewPlayer, which is the state Register expects to follow.
		/// </summary>
		internal void CheckRegistered( string playerKey, TeamPlayCallback<LocalPlayer> callback )
		{
			APICall( "checkRegistered", string.Empty, CallbackAdapter(callback),
						// Write specific request content here
						stream =>
						{
							stream.WriteUTF( playerKey );
						},
						// Process the specific response here
						data =>
						{
							Response<LocalPlayer> response = new Response<LocalPlayer>();
							HandleStandardObjects( response, data );
							// HandleStandardObjects has already read errors and headers from the
							// same bytes; this second pass looks only at the API-specific object
							// types.
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case ResponsePlayerProfile:
										ParsePlayerProfile( responseObject, response, tournamentID: 0, initializeLocalPlayer: true );
										// ParsePlayerProfile may have replaced LocalPlayer with a
										// different cached object, so the key is set on the new
										// one.
										this.LocalPlayer.PlayerKey = playerKey;
										// Since we logged in again, we need to re-check our tournaments.
										ResetTournamentUpdateTime(DateTime.MinValue);
										break;
									case TournamentSchedules:
										ParseTournamentSchedules( responseObject, response );
										
										break;
								}
							}
							// Value is the LocalPlayer even when no profile arrived, so callers
							// always get a player object alongside any error.
							response.Value = this.LocalPlayer;
							if( response.Error != null && response.Error.Type == ErrorType.PlayerNotFound )
							{
								this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.NewPlayer;
							}
							return response;
						} );
		}
		
		/// <summary>
		/// Pulls the LastUpdate of each cached tournament back to the given time if it is later,
		/// never forward. DateTime.MinValue therefore marks every tournament as stale; a timestamp
		/// of 09:30 lowers a tournament updated at 10:00 to 09:30 and leaves one at 09:00
		/// unchanged.
		/// </summary>
		private void ResetTournamentUpdateTime(DateTime tournamentNotificationTimestamp)
		{
			foreach(Tournament tournament in this.TournamentFactory.CachedTournaments)
			{
				if (tournament.LastUpdate > tournamentNotificationTimestamp)
				{
					tournament.LastUpdate = tournamentNotificationTimestamp;
				}
			}
		}

		/// <summary>
		/// Sends ID, key and a millisecond epoch timestamp. Example: a timestamp 1.5 seconds after
		/// 1970-01-01 is written as (long)(1.5 * 1000) = 1500. On PlayerNotFound the local player
		/// is reset to NewPlayer with ID 0, so the next public Login goes through checkRegistered.
		/// </summary>
		private void Login( ulong playerID, string playerKey, DateTime tournamentNotificationTimestamp, TeamPlayCallback<LocalPlayer> callback )
		{
			APICall( "login", string.Empty, CallbackAdapter(callback),
						// write request
						stream =>
						{
							stream.WriteUnsignedLong( playerID );
							stream.WriteUTF( playerKey );
							stream.WriteLong( (long)(TimeUtil.ToSecondsSince1970(tournamentNotificationTimestamp) * 1000) ); 
						},
						// process response
						data =>
						{
							Response<LocalPlayer> response = new Response<LocalPlayer>();
							HandleStandardObjects( response, data );
							// Set before parsing; if a profile arrives, ParsePlayerProfile
							// replaces LocalPlayer but this Value still points at the earlier
							// object.
							response.Value = LocalPlayer;
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case ResponsePlayerProfile:
										ParsePlayerProfile( responseObject, response, tournamentID: 0, initializeLocalPlayer: true );
										ResetTournamentUpdateTime(tournamentNotificationTimestamp);
										break;
									case TournamentSchedules:
										ParseTournamentSchedules( responseObject, response );
										break;
								}
							}
							if( response.Error != null && response.Error.Type == ErrorType.PlayerNotFound )
							{
								this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.NewPlayer;
								this.LocalPlayer.PlayerID = 0;
							}
							return response;
						} );
		}

		/// <summary>
		/// Sends the player ID and a millisecond timestamp and parses only tournament schedules. It
		/// reads the backing field, so the local player must already exist.
		/// </summary>
		private void Refresh( DateTime timestamp, TeamPlayCallback callback )
		{
			ulong playerID = this.localPlayer.PlayerID;
			APICall( "refresh", string.Empty, callback, 
						// write request
						stream =>
						{
							stream.WriteUnsignedLong( playerID );
							stream.WriteLong( (long)(TimeUtil.ToSecondsSince1970(timestamp) * 1000) );
						},
						// process response
						data =>
						{
							Response response = new Response();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case TournamentSchedules:
										ParseTournamentSchedules( responseObject, response );
										break;
								}
							}
							return response;
						} );
			
		}
		
		/// <summary>
		/// Registers the local player with its current name, social networks, all friend lists and
		/// profile data. On success the returned profile object carries only the new player ID,
		/// which is stored along with the key; the player then becomes ExistingPlayer and is
		/// returned.
		/// </summary>
		internal void Register( string playerKey, TeamPlayCallback<LocalPlayer> callback )
		{
			bool updatedFriends = false;
			APICall( "register", string.Empty, CallbackAdapter(callback),
						// Write specific request content here
						stream =>
						{
							stream.WriteUTF( playerKey );
							stream.WriteUTF( this.LocalPlayer.Name );
							stream.WriteLong( 1L );
							stream.WriteByte( (byte)(this.LocalPlayer.DisplaySocialImage ? 1 : 0) );
							WriteSocialNetworks( stream, this.LocalPlayer );
							// True forces every network's friend list to be written; the result
							// records whether any list was sent.
							updatedFriends = WriteFriends( stream, true );
							stream.WriteUTF( this.LocalPlayer.ProfileData );
							stream.WriteUnsignedLong( RequestParameters.Instance.UserID );
							stream.WriteByte( (byte)(this.LocalPlayer.TestPlayer ? 1 : 0) );
						},
						// Process the specific response here
						data =>
						{
							Response<LocalPlayer> response = new Response<LocalPlayer>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case ResponsePlayerProfile:
										this.LocalPlayer.PlayerKey = playerKey;
										using( var input = responseObject.OpenStream() )
										{
											this.LocalPlayer.PlayerID = input.ReadUnsignedLong();
										}
										this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.ExistingPlayer;
										response.Value = this.LocalPlayer;
										break;
								}
							}
							// Friend score lists are dropped from the cache only when friends were
							// actually sent and the call did not fail.
							if (updatedFriends && Error.IsNullOrNoError(response.Error))
							{
								PlayerScoreListFactory.InvalidateFriends();
							}
							return response;
						} );
		}

		/// <summary>
		/// Sends the same profile fields as Register but identifies the player by ID and key.
		/// Throws before any request if the player is not ExistingPlayer. Only friend lists flagged
		/// as needing an update are written.
		/// </summary>
		internal void UpdateProfile( TeamPlayCallback<LocalPlayer> callback )
		{
			if( LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer )
				throw new InvalidOperationException( "Local player must be logged in before you can update their profile." );
			
			bool updatedFriends = false;
			
			APICall( "updateProfile", string.Empty, CallbackAdapter(callback),
						// write request
						stream =>
						{
							stream.WriteUnsignedLong( LocalPlayer.PlayerID );
							stream.WriteUTF( LocalPlayer.PlayerKey );
							stream.WriteUTF( this.LocalPlayer.Name );
							stream.WriteByte( (byte)(this.LocalPlayer.DisplaySocialImage ? 1 : 0) );
							WriteSocialNetworks( stream, this.LocalPlayer );
							updatedFriends = WriteFriends( stream, updateAllFriends: false );
							stream.WriteUTF( LocalPlayer.ProfileData );
							stream.WriteUnsignedLong( RequestParameters.Instance.UserID );
						},
						// process response
						data =>
						{
							Response<LocalPlayer> response = new Response<LocalPlayer>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case ResponsePlayerProfile:
										ParsePlayerProfile( responseObject, response, tournamentID: 0, initializeLocalPlayer: false );
										response.Value = LocalPlayer;
										break;
								}
							}
							// Friend score lists are dropped from the cache only when friends were
							// actually sent and the call did not fail.
							if (updatedFriends && Error.IsNullOrNoError(response.Error))
							{
								// Since the friends changed, we need to invalidate the cache
								PlayerScoreListFactory.InvalidateFriends();
							}
							return response;
						} );
		}
		
		/// <summary>
		/// Joins the local player to a tournament, optionally with a clan. The server replies with
		/// updated schedules, after which the cached player and clan score lists for that
		/// tournament are dropped so they are fetched again.
		/// </summary>
		internal void Join( Tournament tournament, Clan clan, TeamPlayCallback<Tournament> callback )
		{
			if( this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer )
				throw new InvalidOperationException( "Local player must be logged in before you can join tournaments." );
			
			APICall( "joinTournament", string.Empty, CallbackAdapter(callback),
						// write request
						stream =>
						{
							stream.WriteUnsignedLong( this.LocalPlayer.PlayerID );
							stream.WriteUTF( this.LocalPlayer.PlayerKey );
							stream.WriteLong( tournament.TournamentID );
							// A null clan is sent as clan ID 0.
							stream.WriteUnsignedLong( clan == null ? 0UL : clan.ClanID );
							// The schedule's last update is converted to UTC before being turned
							// into epoch milliseconds.
							stream.WriteLong( (long)(TimeUtil.ToSecondsSince1970(tournament.TournamentSchedule.LastUpdate.ToUniversalTime()) * 1000) );
						},
						// process response
						data =>
						{
							Response<Tournament> response = new Response<Tournament>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case TournamentSchedules:
										ParseTournamentSchedules( responseObject, response );
										response.Value = tournament;
										break;
								}
							}
							// Cached score lists for this tournament are invalidated on any
							// successful join, whether or not a schedule object arrived.
							if (Error.IsNullOrNoError(response.Error))
							{
								PlayerScoreListFactory.InvalidateTournament(tournament.TournamentID);
								ClanScoreListFactory.InvalidateTournament(tournament.TournamentID);
							}
							return response;
						} );
		}
		
		/// <summary>
		/// Fetches tournaments for a schedule. The action requirement string travels in the request
		/// header rather than the body. Value2 holds every tournament parsed from the reply; Value
		/// is the schedule looked up from the cache afterwards, which may be null if the reply did
		/// not mention it.
		/// </summary>
		internal void GetTournaments( long tournamentScheduleID, long tournamentID, DateTime lastTournamentScheduleRefresh, string actionRequirement, TeamPlayCallback<TournamentSchedule,Tournament[]> callback )
		{
			APICall( "getTournaments", actionRequirement, CallbackAdapter(callback),
						// write request
						stream =>
						{
							stream.WriteUnsignedLong( this.LocalPlayer.PlayerID );
							stream.WriteLong( tournamentScheduleID );
							stream.WriteLong( tournamentID );
							stream.WriteLong( (long)(TimeUtil.ToSecondsSince1970(lastTournamentScheduleRefresh) * 1000) );
						},
						// process response
						data =>
						{
							Response<TournamentSchedule,Tournament[]> response = new Response<TournamentSchedule,Tournament[]>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case TournamentSchedules:
										response.Value2 = ParseTournamentSchedules( responseObject, response );
										break;
								}
							}
							// Looked up after parsing so a schedule created by
							// ParseTournamentSchedules is found.
							response.Value = this.TournamentScheduleFactory.GetCached(tournamentScheduleID);
							return response;
						} );
		}
		
		/// <summary>
		/// Submits a score, with optional score data and, when the profile is dirty, the profile
		/// data as well. The reply describes only the tournament's own schedule, so the parser is
		/// told the schedule ID and reads a single tournament.
		/// </summary>
		internal void SubmitScore( Tournament tournament, long score, ulong scoreKey, int scorePasscode, string scoreDataOrNull, TeamPlayCallback<Tournament> callback )
		{
			if( this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer )
				throw new InvalidOperationException( "Local player must be logged in before you can submit scores." );
			
			// The dirty flag and profile text are captured now, so edits made while the request is
			// in flight are not lost.
			bool submitProfile = localPlayer.ProfileDataDirty;
			string submittedProfile = localPlayer.ProfileData;
			
			APICall( "submitScore", string.Empty, CallbackAdapter(callback),
						// write request
						stream =>
						{
							stream.WriteUnsignedLong( this.LocalPlayer.PlayerID );
							stream.WriteUTF( this.LocalPlayer.PlayerKey );
							stream.WriteLong( tournament.TournamentID );
							stream.WriteUnsignedLong( scoreKey );
							stream.WriteLong( score );
							stream.WriteInt( scorePasscode );
							// Optional fields are sent as a 0/1 flag byte followed by the string
							// only when the flag is 1.
							stream.WriteByte( (scoreDataOrNull == null ? 0 : 1) );
							if( scoreDataOrNull != null )
							{
								stream.WriteUTF( scoreDataOrNull );
							}
							stream.WriteByte( (byte)(submitProfile ? 1 : 0) );
							if( submitProfile )
							{
								stream.WriteUTF( submittedProfile );
							}
							stream.WriteLong( (long)(TimeUtil.ToSecondsSince1970(tournament.TournamentSchedule.LastUpdate) * 1000) );
						},
						// process response
						data =>
						{
							// Currently the protocol tells us the tournament was updated, but doesn't tell what happened to it.
							Response<Tournament> response = new Response<Tournament>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case TournamentSchedules:
										// Passing the schedule ID makes the parser skip the
										// schedule header and read exactly one tournament for it.
										var updatedTournaments = ParseTournamentSchedules( responseObject, response, tournament.TournamentSchedule.TournamentScheduleID );
										foreach( var updatedTournament in updatedTournaments )
										{
											if( updatedTournament.TournamentID == tournament.TournamentID )
											{
												response.Value = updatedTournament;
												break;
											}
										}
										break;
								}
							}
							// Dirty is cleared only if the profile is unchanged since the
							// snapshot. Example: profile "A" is sent, the player edits it to "B"
							// before the reply, so "A" != "B" and the profile stays dirty for the
							// next submit.
							if( response.Error == null )
							{
								// Profile was submitted along with score
								if( submittedProfile == this.LocalPlayer.ProfileData )
								{
									this.LocalPlayer.ProfileDataDirty = false;
								}
							}
							if (Error.IsNullOrNoError(response.Error))
							{
								PlayerScoreListFactory.InvalidateTournament(tournament.TournamentID);
								ClanScoreListFactory.InvalidateTournament(tournament.TournamentID);
							}
							return response;
						} );
			
		}
		
		/// <summary>
		/// Fetches ranking lists for a tournament or schedule, which works without being logged in.
		/// The reply can hold one updated tournament plus any mix of clan, overall, clan-MVP and
		/// friend-MVP lists, each added to the result array in the order received.
		/// </summary>
		internal void GetRankings( string actionRequirement, ulong clanID, long scheduleID, DateTime scheduleUpdatedDate, long tournamentID, long leagueID, LeaderboardType leaderboardTypes, TeamPlayCallback<ScoreList[]> callback )
		{
			// We're able to get scores without being logged in
			APICall( "getRankings", actionRequirement, CallbackAdapter(callback),
						// write request
						stream =>
						{
							// A player who is not ExistingPlayer is sent as ID 0 so the server
							// treats the request as anonymous.
							var playerID = this.LocalPlayer.PlayerID;
							if (this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer)
							{
								playerID = 0;
							}
							stream.WriteUnsignedLong( playerID );
							stream.WriteUnsignedLong( clanID );
							stream.WriteLong( scheduleID );
							stream.WriteLong( tournamentID );
							stream.WriteLong( leagueID );
							stream.WriteInt( (int)leaderboardTypes );
							stream.WriteLong( (long)(TimeUtil.ToSecondsSince1970(scheduleUpdatedDate) * 1000) );
							Debug.Log("getRankings(playerID = "+playerID+"; clanID = "+clanID+"; scheduleID = "+scheduleID+"; tournamentID = "+tournamentID+"; leagueID = "+leagueID+"; leaderboardTypes = "+((int)leaderboardTypes)+"; lastUpdateTimestamp = "+((long)(TimeUtil.ToSecondsSince1970(scheduleUpdatedDate) * 1000))+")");
						},
						// process response
						data =>
						{
							Response<ScoreList[]> response = new Response<ScoreList[]>();
							Tournament updatedTournament = null;
							List<ScoreList> results = new List<ScoreList>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									// Ranking objects use updatedTournament, and their parsers
									// read its TournamentID, so the schedules object has to appear
									// before them in the reply.
									case TournamentSchedules:
										var updatedTournaments = ParseTournamentSchedules( responseObject, response );
										foreach( var tournament in updatedTournaments )
										{
											// A tournamentID of 0 or less takes the first
											// tournament in the reply.
											if (tournament.TournamentID == tournamentID || tournamentID <= 0)
											{
												// Assume we're looking for the only tournament that was updated
												updatedTournament = tournament;
												break;
											}
										}
										break;
									// Each rankings parser returns a cached list keyed by
									// schedule, tournament, clan and friends flag; overall lists
									// use clan 0 and friend lists also use clan 0 with friends
									// set.
									case ClanRankings:
										var clanRankings = ParseClanRankings( responseObject, response, scheduleID, updatedTournament );
										results.Add( clanRankings );
										break;
									case OverallMVPRankings:
										var overallMVPRankings = ParseMVPRankings( responseObject, response, scheduleID, updatedTournament, 0, false );
										results.Add( overallMVPRankings );
										break;
									case ClanMVPRankings:
										var clanMVPRankings = ParseMVPRankings( responseObject, response, scheduleID, updatedTournament, clanID, false );
										results.Add( clanMVPRankings );
										break;
									case FriendMVPRankings:
										var friendMVPRankings = ParseMVPRankings( responseObject, response, scheduleID, updatedTournament, 0, friends: true );
										results.Add( friendMVPRankings );
										break;
								}
							}
							Debug.Log("get rankings response:" + response);
							response.Value = results.ToArray();
							return response;
						} );
		}
		
		/// <summary>
		/// Fetches another player's profile either by player ID or by social network ID. The
		/// returned Player comes from the player cache, not the local player.
		/// </summary>
		internal void GetPlayerProfile( ulong playerID, SocialNetwork? socialNetwork, string socialNetworkID, long scheduleID, long tournamentID, string actionRequirement, TeamPlayCallback<Player> callback )
		{
			APICall( "getPlayerProfile", actionRequirement, CallbackAdapter(callback),
						stream =>
						{
							// The social form is used only when both the network and a non-empty
							// ID are given; otherwise the plain player ID form is sent.
							if (socialNetwork.HasValue && !string.IsNullOrEmpty(socialNetworkID))
							{
								// This form of the request requires the caller to have a valid playerKey
								stream.WriteLong(0);
								stream.WriteByte((byte)socialNetwork);
								stream.WriteUTF(socialNetworkID);
							}
							else
							{
								stream.Write( playerID );
								stream.WriteByte( 0 ); // 0 means we're not trying to validate the local player's player key
							}
							stream.Write( scheduleID );
							stream.Write( tournamentID );
						},
						data =>
						{
							Response<Player> response = new Response<Player>();
							HandleStandardObjects( response, data );
							foreach( var responseObject in ResponseObject.ReadResponseObjects( data ) )
							{
								switch( responseObject.Type )
								{
									case ResponsePlayerProfile:
										response.Value = ParsePlayerProfile( responseObject, response, tournamentID, initializeLocalPlayer: false );
										break;
								}
							}
							return response;
						} );
		}

		/// <summary>
		/// Turns a typed callback into the untyped form APICall expects. It casts the Response back
		/// to Response&lt;T&gt;, so the matching parser must create a Response&lt;T&gt;. A null
		/// callback becomes a no-op.
		/// </summary>
		private TeamPlayCallback CallbackAdapter<T>( TeamPlayCallback<T> callback )
		{
			return r =>
				{
					if( callback != null )
					{
						callback( (Response<T>)r, ((Response<T>)r).Value );
					}
				};
		}

		/// <summary>
		/// Two-value form of the adapter; the parser must create a Response&lt;T1,T2&gt;, whose
		/// Value and Value2 are passed on.
		/// </summary>
		private TeamPlayCallback CallbackAdapter<T1, T2>( TeamPlayCallback<T1, T2> callback )
		{
			return r =>
				{
					if( callback != null )
					{
						Response<T1, T2> rv = (Response<T1, T2>)r;
						callback( rv, rv.Value, rv.Value2 );
					}
				};
		}
		
		/// <summary>
		/// Builds the request coroutine and hands it to ThreadingUtil instead of running it in
		/// place, so the result always arrives through the callback.
		/// </summary>
		private void APICall(string api, string requiredActionID, TeamPlayCallback callback, Action<ExtendedDataOutputStream> writeSpecificRequestContent, Func<byte[],Response> responseProcessor)
		{
			IEnumerator coroutine = APICallCoroutine( api, requiredActionID, callback, writeSpecificRequestContent, responseProcessor );
			ThreadingUtil.Instance.RunLater( ThreadingUtil.FlattenCoroutine( coroutine ), 0 );
		}

		private IEnumerator APICallCoroutine( string api,
										string requiredActionID,
										TeamPlayCallback callback,
										Action<ExtendedDataOutputStream> writeSpecificRequestContent,
										Func<byte[],Response> responseProcessor )
		{
			// Each exit below sets this from responseProcessor, so the Response has the type that
			// the CallbackAdapter cast expects.
			Response response = null;
			// When disabled, no request is built; the parser gets null bytes just to create a
			// typed Response carrying a Disabled error.
			if (disabled)
			{
				response = responseProcessor(null);
				response.Error = new Error(ErrorType.Disabled, "Team Play is disabled");
				callback(response);
				yield break;
			}
			
			// Build request
			var baseRequestStream = new MemoryStream();
			
			// Sauron request header is uncompressed.  There's probably no reason for that any more
			Sauron.WriteSauronHeader( baseRequestStream, TeamPlayDataVersion, TeamPlayMinorVersion );
			
			// Reserve space for the SHA1 hash
			int sha1Start = (int)baseRequestStream.Length;
			// A SHA1 hash is 20 bytes. The stream is lengthened by 20 placeholder bytes after the
			// uncompressed header, and writing resumes after them. Example: a 12-byte header gives
			// sha1Start 12 and sha1End 32.
			int sha1End = sha1Start + 20;
			baseRequestStream.SetLength( sha1End );
			baseRequestStream.Seek( sha1End, SeekOrigin.Begin ); // continue writing after the reserved hash
			
			// Wrap the output stream with compression
			GZipOutputStream gzipOutputStream = new GZipOutputStream( baseRequestStream );
			// All writes through requestStream, from here on, are gzip-compressed into
			// baseRequestStream after the hash slot.
			ExtendedDataOutputStream requestStream = new ExtendedDataOutputStream( gzipOutputStream );
			
			// Write the remainder of the header stuff
			requestStream.WriteByte( (byte)(UseTestDatabase ? 1 : 0) );
			// AppID and the action requirement follow the test-database byte; a null requirement
			// is written as an empty string.
			requestStream.WriteUTF( AppID );
			requestStream.WriteUTF( requiredActionID == null ? string.Empty : requiredActionID );
			
			// Write the API-specific part of the request
			writeSpecificRequestContent( requestStream );
			
			requestStream.Close();
			gzipOutputStream.Finish(); // Don't really need to close the GZipOutputStream, but need to be certain the last bit is flushed from SharpZipLib buffers
			
			// Hash the compressed payload together with the salt
			SHA1 sha1 = SHA1.Create();
			// The hash covers only the compressed bytes after the slot, followed by the salt, so
			// the header and slot are outside it. Example: with sha1End 32 and a 100-byte payload,
			// bytes 32 to 99 are hashed, then the result fills bytes 12 to 31.
			var payload = baseRequestStream.ToArray();
			sha1.TransformBlock( payload, sha1End, (payload).Length - sha1End, payload, sha1End );
			sha1.TransformFinalBlock( SecretSalt, 0, SecretSalt.Length );
			var hash = sha1.Hash;
			// Write the hash into data
			Array.Copy( hash, 0, payload, sha1Start, hash.Length );
			
			// The request is disposed when the coroutine leaves this block, including on the early
			// yield break after an error.
			using( SauronRequest request = new SauronRequest( testServer, TeamPlayURLBase + api, payload, null ) )
			{
				yield return request.MakeRequest();
				// A transport error reaches the callback only if one was given. An error text
				// starting with "500" is reported as ServerError; anything else is a NetworkError.
				if( !string.IsNullOrEmpty( request.Error ) )
				{
					string error = "Failed to make \"" + api + "\" call: " + request.Error;
					Debug.LogError(error);
					if( callback != null )
					{
						response = responseProcessor( null );
						if( request.Error.StartsWith("500") ) // Internal Server Error
						{
							response.Error = new Error(ErrorType.ServerError, error);
						}
						else
						{
							response.Error = new Error(ErrorType.NetworkError, error);
						}
						callback( response );
					}
					yield break;
				}
				
				byte[] compressedBytes = request.Bytes;
				
				try
				{
					// GZipUtil gives null for a body that is not whole gzip data
					byte[] decompressed = GZipUtil.Decompress( compressedBytes );
					// Turning a null result into an exception routes it to the catch below, giving
					// a BadResponse error like any parse failure.
					if( decompressed == null ) throw new InvalidDataException( "The response is not valid gzip data" );
					response = responseProcessor( decompressed );
				}
				catch( Exception x )
				{
					// Any exception thrown by the parser, such as reading past the end of the
					// data, also lands here.
					Debug.LogError( "Exception processing response: " + x );
					response = responseProcessor( null );
					response.Error = new Error( ErrorType.BadResponse, x ); // this overwrites the return value from the call above
				}
				
				
			}
			
			// Reached only after a completed request, with either a parsed response or a
			// BadResponse error.
			if( callback != null )
				callback( response );
		}
		
		/// <summary>
		/// Reads the object types that every reply may contain: error message, headers and session
		/// controller name. Other types are skipped here and left to the caller's own pass over the
		/// same bytes.
		/// </summary>
		private void HandleStandardObjects( Response response, byte[] data)
		{
			foreach( var obj in ResponseObject.ReadResponseObjects( data ) )
			{
				switch( obj.Type )
				{
					// The error's text is taken from the object's payload; a later error object
					// would replace an earlier one.
					case ResponseErrorMessage:
						// It's assumed that we will eventually switch over to an error code here...  For now string errors are logged
						response.Error = new Error( obj.PayloadAsString );
						break;
					case ResponseHeaders:
						using( ExtendedDataInputStream headerStream = obj.OpenStream() )
						{
							// Fixed field order: action-success flag, upgrade warning flag,
							// upgrade message and upgrade date in epoch milliseconds.
							bool requiredActionSuccess = headerStream.ReadBoolean();
							bool warnUpgrade = headerStream.ReadBoolean();
							string upgradeMessage = headerStream.ReadUTF();
							DateTime upgradeDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime( headerStream.ReadLong() );
							response.Headers = new Headers( requiredActionSuccess, warnUpgrade, upgradeMessage, upgradeDate );
						}
						break;
					case ResponseSessionControllerName:
						using( ExtendedDataInputStream controllerStream = obj.OpenStream() )
						{
							response.SessionControllerName = controllerStream.ReadUTF();
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Writes (network byte, ID string) pairs with the main network first, then every other
		/// network once, ending with a 0 byte. Network code 0 therefore cannot be sent as a real
		/// network.
		/// </summary>
		private void WriteSocialNetworks( ExtendedDataOutputStream stream, Player player )
		{
			if (player.MainSocialNetwork.HasValue)
			{
				stream.WriteByte( (byte)player.MainSocialNetwork );
				stream.WriteUTF( player.GetSocialNetworkID(player.MainSocialNetwork.Value) );
			}
			foreach (var kvp in player.GetSocialNetworkIDs())
			{
				// Skips the main network, which was already written above; when there is no main
				// network nothing is skipped.
				if (!(kvp.Key == player.MainSocialNetwork))
				{
					stream.WriteByte( (byte)kvp.Key );
					stream.WriteUTF( kvp.Value );
				}
			}
			// Write an empty to mark the end of the list
			stream.WriteByte( 0 );
		}
		
		/// <summary>
		/// Writes the networks and friends of the local player to the server.
		/// </summary>
		/// <param name="stream">Stream.</param>
		/// <param name="updateAllFriends">If set to <c>true</c> friends will always be updated; false to update only those lists that need updating.</param>
		private bool WriteFriends( ExtendedDataOutputStream stream, bool updateAllFriends )
		{
			// Write data to stream
			bool updated = false;
			// Format per network: the network byte, each friend string, then an empty string as
			// the end marker; a 0 byte ends the whole list. Networks whose friend list is null are
			// left out even when updateAllFriends is true.
			foreach (var kvp in this.LocalPlayer.GetSocialNetworkIDs())
			{
				SocialNetwork network = kvp.Key;
				IEnumerable<string> friends = this.LocalPlayer.GetFriends(network);
				if (friends != null)
				{
					if ( updateAllFriends || this.LocalPlayer.GetNeedsToSetFriends(network))
					{
						updated = true;
						// Update the friends for this network
						stream.WriteByte((byte)network);
						foreach (string friend in friends)
						{
							stream.WriteUTF(friend);
						}
						stream.WriteUTF(string.Empty);
						// The flag is cleared while the request is being written, before the
						// server has answered.
						this.LocalPlayer.SetNeedsToUpdateFriendsNow(network, false);
					}
				}
			}
			
			// Write an empty to mark the end of the list
			stream.WriteByte( 0 );
			// Callers use this to decide whether friend score lists must be dropped from the cache
			// after a successful reply.
			return updated;
		}
		
		/// <summary>
		/// Reads the reply form of the social network list: repeated (network byte, ID string,
		/// primary flag) triples ending at a 0 network byte, handing each triple to the callback.
		/// </summary>
		private void ReadSocialNetworks(ExtendedDataInputStream stream, Action<SocialNetwork,string,bool> callback)
		{
			while (true)
			{
				byte networkCode = stream.ReadByte();
				if (networkCode == 0) break;
				string socialNetworkID = stream.ReadUTF();
				bool isPrimary = stream.ReadBoolean();
				callback.Invoke((SocialNetwork)networkCode, socialNetworkID, isPrimary);
			}
		}
		
		/// <summary>
		/// Reads one profile object: ID, clan ID for the tournament, an unused timestamp, name,
		/// social image flag, social networks, cheater type, profile data, last online time and
		/// four trophy or participation counters. With initializeLocalPlayer the cached local
		/// player for the ID becomes LocalPlayer and is marked ExistingPlayer.
		/// </summary>
		private Player ParsePlayerProfile( ResponseObject obj, Response response, long tournamentID, bool initializeLocalPlayer )
		{
			using( var stream = obj.OpenStream() )
			{
				ulong playerID = stream.ReadUnsignedLong();
				Player player;
				if( initializeLocalPlayer )
				{
					player = this.PlayerFactory.GetCachedOrCreateNewLocalPlayer( playerID );
					// Retaining keeps the factory tracking this player object so later updates
					// reach it.
					this.PlayerFactory.Retain( playerID, player );  // Retain the local player so that we can track its updates.
					LocalPlayer = (LocalPlayer)player;
				}
				else
				{
					player = this.PlayerFactory.GetCachedOrCreateNew( playerID );
				}
				if( initializeLocalPlayer )
				{
					player.PlayerID = playerID;
					LocalPlayer.RegistrationState = LocalPlayerRegistrationState.ExistingPlayer;
				}
				ulong clanID = stream.ReadUnsignedLong();
				player.SetClanID(tournamentID, clanID);

				stream.ReadLong(); // timestamp, not used here
				player.Name = stream.ReadUTF();
				player.DisplaySocialImage = stream.ReadBoolean();
				ReadSocialNetworks( stream, player.SetSocialNetworkID );
				player.CheaterType = stream.ReadInt64();
				string profileData = stream.ReadUTF();
				// A LocalPlayer read without initialization keeps its own profile text; it is only
				// marked dirty when the server's copy differs, so the next SubmitScore sends it.
				if( initializeLocalPlayer || !(player is LocalPlayer))
				{
					player.RawProfileData = profileData;
				}
				else
				{
					// Don't overwrite profileData if we have a valid local player
					((LocalPlayer)player).ProfileDataDirty = player.RawProfileData != profileData;
				}
				// LastUpdate uses the reply time rather than the client clock.
				player.LastOnlineDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime( stream.ReadInt64() );
				player.ClanWinTrophies = stream.ReadInt();
				player.OverallMVPTrophies = stream.ReadInt();
				player.ClanMVPTrophies = stream.ReadInt();
				player.TournamentsParticipated = stream.ReadInt();
				player.LastUpdate = response.ResponseTime;
				
				return player;
			}
		}
		
		/// <summary>
		/// Parses schedules, each followed by tournaments, each list ending with a 0 ID. With
		/// singleTournamentScheduleID set, the schedule ID, type and data are not on the wire, and
		/// exactly one tournament is read. Every tournament is fetched from the cache, updated
		/// between WillUpdate and DidUpdate, and returned in wire order.
		/// </summary>
		private Tournament[] ParseTournamentSchedules( ResponseObject obj, Response response, long singleTournamentScheduleID = 0 )
		{
			List<Tournament> tournaments = new List<Tournament>();
			using( ExtendedDataInputStream stream = obj.OpenStream() )
			{
				while( true )
				{
					long tournamentScheduleID;
					// A schedule ID of 0 read here ends the outer loop.
					if (singleTournamentScheduleID == 0)
					{
						tournamentScheduleID = stream.ReadInt64();
					}
					else
					{
						tournamentScheduleID = singleTournamentScheduleID;
					}
					if( tournamentScheduleID == 0 )
						break;
					
					var tournamentSchedule = this.TournamentScheduleFactory.GetCachedOrCreateNew(tournamentScheduleID);
		
					if( singleTournamentScheduleID == 0 )
					{
						int type = stream.ReadInt(); // Type is 1 meaning monthly, everything else is reserved
						if( type != 1 )
						{
							Debug.LogWarning( "Unknown tournament type: " + type );
						}
						tournamentSchedule.RawTournamentScheduleData = stream.ReadUTF();
					}
					// The schedule is stamped with the reply time even when its type and data were
					// not sent.
					tournamentSchedule.LastUpdate = response.ResponseTime;
					// Remembers where this schedule's tournaments start in the shared list so only
					// they are passed to UpdateTournaments below.
					int oldTournamentsCount = tournaments.Count;
					
					while( true )
					{
						long tournamentID = stream.ReadInt64();
						if( tournamentID == 0 )
							break;
						
						Tournament tournament = this.TournamentFactory.GetCachedOrCreateNew(tournamentID);
						tournaments.Add( tournament );
						
						tournament.WillUpdate();
						
						tournament.TournamentSchedule = tournamentSchedule;

						tournament.StartDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime( stream.ReadInt64() );
						tournament.EndDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime( stream.ReadInt64() );
					
						tournament.MaxPlayers = stream.ReadInt32();
						tournament.RawState = stream.ReadByte();
						tournament.ScoreType = (TournamentScoringType)stream.ReadByte();
						tournament.ScoreSeed = stream.ReadInt64();
						tournament.RawTournamentData = stream.ReadUTF();
						// An empty or missing tournament data string is replaced with a built-in
						// default rewards document.
						if (string.IsNullOrEmpty(tournament.RawTournamentData))
						{
							// For now, load a struct that has new-style rewards
							tournament.RawTournamentData = "{\"cost\":\"seasonProgress=@log(3*percentThroughSeason+1, 4),dropoff=@max((((((teamPlace-1)\\/20)\\/2+0.5)**-2)-1)\\/3,0),@round(seasonProgress*dropoff*2000)\",\"teamMVP\":[{\"prizes\":[{\"quantity\":\"25\",\"currency\":\"premium\"}],\"expression\":\"teamMVPRank == 1\",\"placeDisplay\":\"1st Place\"},{\"prizes\":[{\"quantity\":\"15\",\"currency\":\"premium\"}],\"expression\":\"teamMVPRank > 1 && teamMVPRank < 5\",\"placeDisplay\":\"2-4\"},{\"prizes\":[{\"quantity\":\"10\",\"currency\":\"premium\"}],\"expression\":\"teamMVPRank >= 5 && teamMVPRank <= 20\",\"placeDisplay\":\"5-20\"}],\"team\":[{\"prizes\":[{\"quantity\":\"2000\",\"currency\":\"basic\"}],\"expression\":\"teamRank == 1\",\"placeDisplay\":\"1st Place\"},{\"prizes\":[{\"quantity\":\"500\",\"currency\":\"basic\"}],\"expression\":\"teamRank== 2 || teamRank == 3\",\"placeDisplay\":\"2nd & 3rd\"},{\"prizes\":[{\"quantity\":\"100\",\"currency\":\"basic\"}],\"expression\":\"teamRank > 3\",\"placeDisplay\":\"4-30\"}],\"leagueMVP\":[{\"prizes\":[{\"quantity\":\"100\",\"currency\":\"premium\"}],\"expression\":\"leagueMVPRank == 1\",\"placeDisplay\":\"1st Place\"},{\"prizes\":[{\"quantity\":\"50\",\"currency\":\"premium\"}],\"expression\":\"leagueMVPRank >= 2 && leagueMVPRank <= 9\",\"placeDisplay\":\"2-9\"},{\"prizes\":[{\"quantity\":\"10\",\"currency\":\"premium\"}],\"expression\":\"leagueMVPRank >= 10 && leagueMVPRank <= 100\",\"placeDisplay\":\"10-100\"}]}";
						}
						tournament.RegisteredPlayers = stream.ReadInt32();
						tournament.Registered = stream.ReadBoolean();
						
						// Player-specific fields are on the wire only for tournaments the local
						// player is registered in; their order has to match exactly or every later
						// read is misaligned.
						if( tournament.Registered )
						{
							ulong clanID = stream.ReadUInt64(); // Clan ID
							// Uses the backing field directly, so a local player must already
							// exist when a registered tournament is parsed.
							this.localPlayer.SetClanID(tournamentID, clanID);
							tournament.PlayerClanID = clanID;
							tournament.PlayerClanNumberOfPlayers = stream.ReadInt64();
							long myScore = stream.ReadInt64();
							long clanScore = stream.ReadInt64();
							int clanRank = stream.ReadInt32();
							int clanRankChange = stream.ReadInt32();
							int playerClanRank = stream.ReadInt32();
							int playerClanRankChange = stream.ReadInt32();
							int overallRank = stream.ReadInt32();
							int overallRankChange = stream.ReadInt32();
							
							PlayerScore scoreInfo = new PlayerScore(this);
							scoreInfo.ClanID = clanID;
							scoreInfo.LastUpdate = response.ResponseTime;
							scoreInfo.PlayerID = this.localPlayer.PlayerID;
							scoreInfo.Name = this.localPlayer.Name;
							scoreInfo.Tournament = tournament;
							scoreInfo.Value = myScore;
							foreach (var kvp in localPlayer.GetSocialNetworkIDs())
							{
								scoreInfo.SetSocialNetworkID(kvp.Key, kvp.Value, kvp.Key == localPlayer.MainSocialNetwork);
							}
							scoreInfo.ClanRank = playerClanRank;
							scoreInfo.ClanRankChange = playerClanRankChange;
							scoreInfo.OverallRank = overallRank;
							scoreInfo.OverallRankChange = overallRankChange;
							// The 0/1 byte says whether a score data string follows; any other
							// value reads nothing more.
							byte haveScore = stream.ReadByte();
							switch( haveScore )
							{
							case 0: // do nothing
								break;
							case 1:
								scoreInfo.ScoreData = stream.ReadUTF();
								break;
							}
							List<TrophyType> trophies = new List<TrophyType>();
							while (true)
							{
								byte trophyCode = stream.ReadByte();
								if (trophyCode == 0) break;
								trophies.Add((TrophyType)trophyCode);
							}
							tournament.Trophies = trophies.ToArray();

							tournament.PlayerScore = scoreInfo;
							// A clan score is built only when the player has a clan; with clan ID
							// 0 the tournament's ClanScore is left as it was.
							if( clanID != 0 )
							{
								ClanScore clanScoreInfo = new ClanScore(this);
								clanScoreInfo.LastUpdate = response.ResponseTime;
								clanScoreInfo.Value = clanScore;
								clanScoreInfo.Tournament = tournament;
								clanScoreInfo.Rank = clanRank;
								clanScoreInfo.RankChange = clanRankChange;
								tournament.ClanScore = clanScoreInfo;
							}
						}
						// One last time for the tournament
						tournament.LastUpdate = response.ResponseTime;
						tournament.DidUpdate();
						
						if( singleTournamentScheduleID != 0 )
							break;
					}
					
					// Example: if the list held 3 tournaments before this schedule and 5 after,
					// GetRange(3, 2) passes only this schedule's two.
					tournamentSchedule.UpdateTournaments( tournaments.GetRange(oldTournamentsCount, tournaments.Count - oldTournamentsCount).ToArray() );
					
					if( singleTournamentScheduleID != 0 )
						break;
				}
			}
			
			Tournament[] result = tournaments.ToArray();
			
			// Check the results for notifications...
			foreach (var tournament in result)
			{
				// Every registered tournament whose state is Completed posts an ended
				// notification, on each parse, not only on the first.
				if (tournament.Registered && tournament.State == TournamentState.Completed)
				{
					// Tournament ended notification
					NotificationCenter.DefaultCenter.PostNotification(Tournament.EndedNotification, tournament);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Fills the cached clan ranking list for the tournament from (clan ID, rank, score, rank
		/// change) rows ending at clan ID 0. The list's own score is the tournament's ClanScore.
		/// </summary>
		private ScoreList<ClanScore> ParseClanRankings( ResponseObject obj, Response response, long scheduleID, Tournament tournament )
		{
			using( var stream = obj.OpenStream() )
			{
				// Clan lists are keyed with clan 0 and friends false, the same key shape the
				// overall MVP list uses in the other cache.
				ScoreList<ClanScore> list = this.ClanScoreListFactory.GetCachedOrCreateNew( new ScoreListIdentifier( scheduleID, tournament.TournamentID, 0, false ) );
				List<ClanScore> scores = new List<ClanScore>();
				list.Tournament = tournament;
				list.PlayerScore = tournament.ClanScore;
				while( true )
				{
					ulong clanID = stream.ReadUnsignedLong();
					if( clanID == 0 )
						break;
					
					int rank = stream.ReadInt();
					long score = stream.ReadLong();
					int rankChange = stream.ReadInt();
					
					ClanScore scoreInfo = new ClanScore(this);
					scoreInfo.LastUpdate = response.ResponseTime;
					scoreInfo.Rank = rank;
					scoreInfo.Value = score;
					scoreInfo.RankChange = rankChange;
					scoreInfo.ClanID = clanID;
					// A clan missing from the clan cache gets a placeholder name that includes its
					// ID.
					Clan clan = ClanFactory.GetCached(clanID);
					if (clan == null)
					{
						scoreInfo.Name = "(unknown team " + clanID + ")";
					}
					else
					{
						scoreInfo.Name = clan.Name;
					}
					scoreInfo.Tournament = tournament;
					
					scores.Add( scoreInfo );
				}
				
				list.LastUpdate = response.ResponseTime;
				list.Scores = scores.ToArray();
				
				return list;
			}
		}
		
		/// <summary>
		/// Fills one cached MVP list. clanID 0 without friends is the overall list, a nonzero
		/// clanID is a clan list and friends selects the friend list. The mode decides which rank
		/// and rank change fields receive the row values and which extra fields are read.
		/// </summary>
		private ScoreList<PlayerScore> ParseMVPRankings( ResponseObject obj, Response response, long scheduleID, Tournament tournament, ulong clanID, bool friends )
		{
			using( var stream = obj.OpenStream() )
			{
				ScoreList<PlayerScore> list = this.PlayerScoreListFactory.GetCachedOrCreateNew( new ScoreListIdentifier( scheduleID, tournament.TournamentID, clanID, friends ) );
				List<PlayerScore> scores = new List<PlayerScore>();
				list.Tournament = tournament;
				// For overall and own-clan lists the player's score comes from the tournament, so
				// it is set even when the player is not among the rows.
				if (!friends)
				{
					if (clanID == 0 || clanID == tournament.PlayerClanID)
					{
						// If we are fetching the overall or current team list, and we are part of it, then update the tournament
						list.PlayerScore = tournament.PlayerScore;
					}
				}
				while( true )
				{
					ulong playerID = stream.ReadUnsignedLong();
					if( playerID == 0 )
						break;
					
					PlayerScore score = new PlayerScore(this);
					score.PlayerID = playerID;
					score.Tournament = tournament;
					int rank = stream.ReadInt();
					if (clanID == 0 && !friends)
					{
						score.OverallRank = rank;
					}
					else if (!friends)
					{
						score.ClanRank = rank;
					}
					else
					{
						score.FriendRank = rank;
					}
					score.Name = stream.ReadUTF();
					ulong scoreClanID = clanID;
					// Rows carry their own clan ID only when the list is not restricted to one
					// clan.
					if (clanID == 0)
					{
						scoreClanID = stream.ReadUnsignedLong();
					}
					score.ClanID = scoreClanID;
					score.DisplaySocialImage = stream.ReadBoolean();
					ReadSocialNetworks(stream, score.SetSocialNetworkID);
					score.LastOnlineDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(stream.ReadInt64());
					score.Value = stream.ReadLong();
					// Friend rows also carry the clan and overall ranks.
					if (friends)
					{
						score.ClanRank = stream.ReadInt();
						score.OverallRank = stream.ReadInt();
					}
					int rankChange = stream.ReadInt();
					if (clanID == 0 && !friends)
					{
						score.OverallRankChange = rankChange;
					}
					else if (!friends)
					{
						score.ClanRankChange = rankChange;
					}
					else
					{
						score.FriendRankChange = rankChange;
					}
					
					byte haveScore = stream.ReadByte();
					switch( haveScore )
					{
					case 0: // do nothing
						break;
					case 1:
						score.ScoreData = stream.ReadUTF();
						break;
					}
					
					// Update the player's score
					if (playerID == LocalPlayer.PlayerID && list.PlayerScore == null)
					{
						// Otherwise the first row with the local player's ID becomes the list's
						// player score when none was set yet.
						list.PlayerScore = score;
					}
					
					scores.Add( score );
				}
				
				list.LastUpdate = response.ResponseTime;
				list.Scores = scores.ToArray();
				list.ClanID = clanID;
				
				if (friends)
				{
					// Update the tournament's notion of how many friends there are
					// We do the subtraction because if we are in this tournament, it'll include the local player among the "friends"
					int friendsRegistered = list.Scores.Length;
					if (list.PlayerScore != null)
					{
						friendsRegistered -= 1;
					}
					tournament.NumberOfFriendsRegistered = friendsRegistered;
				}
				
				return list;
			}
		}

#region Constants
		/// <summary>
		/// Version numbers written into the uncompressed request header.
		/// </summary>
		private const int TeamPlayDataVersion = 5;
		private const int TeamPlayMinorVersion = 1;
		
		// The update headers for Team Play
		private const byte ResponseErrorMessage = 1;
		/// <summary>
		/// Type codes of the objects inside a reply, matched by HandleStandardObjects and each
		/// request's parser.
		/// </summary>
		private const byte ResponseHeaders = 2;
		private const byte ResponsePlayerProfile = 3;
		private const byte TournamentSchedules = 4;
		private const byte ClanRankings = 5;
		private const byte OverallMVPRankings = 6;
		private const byte ClanMVPRankings = 7;
		private const byte FriendMVPRankings = 8;
		private const byte ResponseSessionControllerName = 10;
#endregion Constants
		
#region Fields
		// Replace with the salt shared with the server
		private static readonly byte[] SecretSalt = new byte[] {
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00
		};
		
		/// <summary>
		/// The Unix epoch, which converts to a request timestamp of 0 milliseconds.
		/// </summary>
		public static readonly DateTime NoTimeRequirement = TimeUtil.ConvertMillisecondsSince1970ToDateTime(0);
		public const string NoActionRequirement = "";
		
		/// <summary>
		/// Backing field of UseTestDatabase; false until set.
		/// </summary>
		private bool useTestDatabase = false;

		/// <summary>
		/// Static, so disabling applies to every session in the process.
		/// </summary>
		private static bool disabled = false;
		private TestServer testServer;
		private LocalPlayer localPlayer;

#endregion Fields
			
		/// <summary>
		/// Requires a non-empty app ID and builds the tournament, player and score-list factories
		/// with this session. The URL base is the shared Sauron host when the "UseSauronTestHost"
		/// preference is above 0, otherwise a host derived from the app ID.
		/// </summary>
		public TeamPlaySession( string appID, TestServer server = null )
		{
			if (string.IsNullOrEmpty(appID))
				throw new ArgumentException("appID must be non-empty");
			
			this.AppID = appID;
			this.testServer = server;
			this.TournamentScheduleFactory = new TournamentScheduleFactory(this);
			this.TournamentFactory = new TournamentFactory(this);
			this.PlayerFactory = new PlayerFactory(this);
			this.PlayerScoreListFactory = new ScoreListFactory<PlayerScore>(this);
			this.ClanScoreListFactory = new ScoreListFactory<ClanScore>(this);
			
			if (PlayerPrefs.GetInt("UseSauronTestHost", 0) > 0)
			{
				this.TeamPlayURLBase = "https://" + Sauron.HostName + "/teamPlay/";
			}
			else
			{
				this.TeamPlayURLBase = "https://" + appID + ".teamplay.example/teamPlay/";
			}
		}
		
	}
}
