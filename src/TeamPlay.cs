/*
 * Keeps the local player's Team Play state in step with the server and the save game: it logs in,
 * registers or updates the profile, syncs the list of tournaments and submits earned points. The
 * lazily built Session getter is the entry point most members go through, and reading it can
 * itself start a login when the save holds a PlayerID but the session has no player yet.
 * Tournament syncing and point submission are written as iterator methods driven by a
 * CoroutineCoordinator. Each request raises OperationCount before it is sent and lowers it in its
 * callback, so code after a yield runs only once every request started in the previous stage has
 * answered. The save game holds the lasting state: player ID, local GUID, known and joined
 * tournaments. This class keeps only in-flight flags and the queue of point submissions that have
 * not been sent yet.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebar;
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;
using Tournament=Rebar.Sauron.TeamPlay.Tournament;
using Error=Rebar.Sauron.TeamPlay.Error;

public class TeamPlay {
	public const string PointsSubmittedNotification = "TeamPlayPointsSubmitted";
	public const string TournamentsToPointsKey = "tournamentsToPoints";
	
	public const int TournamentCompletionBufferInSeconds = 50; // Don't consider a game completed until we're this many seconds past the tournament end date/time.
	
	private SaveGame SaveGame;
	private TeamPlaySession session;
	/// <summary>
	/// Stays true across calls until an update or register request succeeds, so a change whose
	/// request failed is sent again on the next UpdateProfileIfNecessary call.
	/// </summary>
	private bool localPlayerDirty; // if the local player's profile has been changed and needs to be updated on the server
	/// <summary>
	/// Set while a server login is in flight, so that repeated Login calls only add their callbacks
	/// instead of starting a second login.
	/// </summary>
	private bool loggingIn;
	/// <summary>
	/// Multicast delegate that collects every callback passed to Login while one login is pending;
	/// all of them get the same error when it ends.
	/// </summary>
	private Action<Error> runWhenLoginFinishes;
	/// <summary>
	/// Points waiting to be sent. An entry is removed only after a run that started with it ends,
	/// so points earned during a submission stay queued for the next one.
	/// </summary>
	private List<PointSubmission> Submissions = new List<PointSubmission>();	
	/// <summary>
	/// True from the start of a coordinated submission until PointsSubmissionFinished; while it is
	/// set, SubmitPoints only queues the new points.
	/// </summary>
	private bool submitting;
	
	/// <summary>When points were last submitted successfully; leaderboards fetched later include them.</summary>
	public DateTime LastUserPointSubmission { get; private set; }
	
	/// <summary>
	/// Shared accumulator for one sync run. The schedule and tournament callbacks all write into
	/// the same instance, and the final stage reads it.
	/// </summary>
	class SyncTournamentsData
	{
		public Action<Error, TelratraTournament[]> Callback;
		public List<TelratraTournament> Tournaments = new List<TelratraTournament>();
		public List<long> InvalidTournamentIDs;
		public Error Error = null;
	}

	public TeamPlay(SaveGame saveGame)
	{
		SaveGame = saveGame;
	}

	// true if we have a player key entry on the server.  This doesn't necessarily mean everything has been set up.
	public bool RegisteredForTeamPlay {
		get {
			// Reading Session here can start a login as a side effect when the save has a PlayerID
			// but the session has no player.
			return SaveGame.GameData.TeamPlay.PlayerID != 0 && Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer;
		}
	}
	
	// called when the game becomes the current Rebar game
	public void BecomeCurrentGame() {
		// Paired with ResignCurrentGame, which removes every observation this object registered.
		NotificationCenter.DefaultCenter.AddObserver(RefreshFacebookFriends, "IdentityProviderAuthenticationChangedNotification", IdentityProviderFacebook.Instance, false);
	}
	
	// called when the game resigns as the current game
	public void ResignCurrentGame() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void RefreshFacebookFriends(Notification note)
	{
		FacebookFriendsList.RefreshFriendsList(delegate(List<FacebookFriendsList.Friend> list) {
			// Registration is never started from here; the profile is only pushed for a player the
			// server already knows.
			if (list != null &&  Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer) {
				UpdateProfileIfNecessary(null, false);
			}	
		});
	}
	
	string MakePlayerKey(string type, string key)
	{
		int accountKeyPrefix = GameplayConfigurationConstants.Instance.TeamPlayAccountKeyPrefix;
		// For example, type "guid" with prefix 7 and key "abc" gives "guid7:abc"; with prefix 0 it
		// gives "guid:abc".
		if (accountKeyPrefix != 0)
			return type + accountKeyPrefix + ":" + key;
		else
			return type + ":" + key;
	}
	
	public string PlayerKey {
		get {
			// A stored GUID always wins, so a player who started anonymously keeps the same key
			// after signing in to Facebook.
			if (SaveGame.GameData.TeamPlay.LocalID != null) {
				return MakePlayerKey("guid", SaveGame.GameData.TeamPlay.LocalID);
			}
			else if (!IdentityProviderFacebook.Instance.Authenticated && SaveGame.Identity.ID == null) // identity may be deleted during registration
			{
				// Side effect: when no identity is available, a fresh GUID is created and stored
				// in the save, and later reads take the first branch.
				return MakePlayerKey("guid", SaveGame.GameData.TeamPlay.LocalID = System.Guid.NewGuid().ToString());
			}
			else {
				string identity = SaveGame.Identity.ID;
				string authenticatedIdentity = IdentityProviderFacebook.Instance.Identity;

				// The saved identity is preferred; the Facebook provider's identity is used only
				// when the saved one is null or empty.
				string combinedIdentity = (string.IsNullOrEmpty(identity)) ? authenticatedIdentity : (identity);
				
				return MakePlayerKey("facebook", combinedIdentity);
			}
		}
	}
	
	public TeamPlaySession Session {
		get {
			if (session == null) {
				// The design console's "Use Test Team Play Server" hands the code's own test server to the session.
				session = new TeamPlaySession("nhlsmash", GameplayConfigurationConstants.Instance.UseTestTeamPlayServer ? new TestTeamPlayServer() : null);
				session.ClanFactory = new TeamFactory(session);
				session.TournamentFactory = new TelratraTournamentFactory(session);
				
				if (TestDevice.IsTestDevice()) {
					// The test database is chosen only on test devices; on other devices the flag
					// just selects which server object the session gets.
					session.UseTestDatabase = GameplayConfigurationConstants.Instance.UseTestTeamPlayServer;
				}
			}
			
			LocalPlayerRegistrationState state = session.LocalPlayer.RegistrationState;
			
			// A saved PlayerID with no session player means a known player who has not logged in
			// this run, so any access through Session starts that login.
			if (state == LocalPlayerRegistrationState.NoPlayer && SaveGame.GameData.TeamPlay.PlayerID != 0)
			{
				Login(null);
			}

			return session;
		}
	}
	
	public TeamFactory TeamFactory {
		get {
			return (TeamFactory) Session.ClanFactory;
		}
	}		
	
	public void Login(Action<Error> callback)
	{
		// Testing the field rather than the Session property lets the first call build the session
		// below without this check.
		if (session != null && session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.NoPlayer) {
			if (callback != null) {
				callback(null);
			}
			return;
		}
		
		if (callback != null) {
			if (runWhenLoginFinishes == null) {
				runWhenLoginFinishes = callback;
			}
			else {
				runWhenLoginFinishes += callback;
			}
		}
		
		if (loggingIn)
			return;
		
		// The flag is set before the Session getter runs further down, so the Login(null) it may
		// trigger comes back at the loggingIn check instead of starting a second login.
		loggingIn = true;
		RefreshFacebookFriends(null);
		
		TeamPlayData tpData = SaveGame.GameData.TeamPlay;

		Session.Login(PlayerKey, tpData.PlayerID, tpData.NotificationKey, delegate(Response<LocalPlayer> response, LocalPlayer localPlayer) {
			Error error = null;
			if (response != null && response.Error != null) {
				// PlayerNotFound is not an error when no PlayerID is saved yet, because that just
				// means a new player; with a saved ID it is passed on to the callbacks.
				if (response.Error.Type != ErrorType.PlayerNotFound || tpData.PlayerID != 0) {
					error = response.Error;	
				}
			}
			
			if (error == null) {
				SynchronizeTournaments(null);
				NotificationCenter.DefaultCenter.PostNotification("TeamPlayLoggedIn", this);
			}
			
			loggingIn = false;
			if (runWhenLoginFinishes != null) {
				// The list is cleared before it is invoked, so a callback that calls Login again
				// starts a new list instead of being dropped or run twice.
				Action<Error> temp = runWhenLoginFinishes;
				runWhenLoginFinishes = null;
				temp(error);
			}
				
			UpdateProfileIfNecessary(null, false);
		});
	}
	
	public void JoinTournament(Tournament tournament, ulong clanID)
	{
		TeamPlayData teamPlay = SaveGame.GameData.TeamPlay;
		// Membership is recorded only once; the notification key is saved the first time this
		// player joins that tournament.
		if (!teamPlay.IsInTournament(tournament.TournamentID)) {
			teamPlay.JoinTournament(tournament.TournamentID);
			teamPlay.NotificationKey = Session.TournamentNotificationKey;
		}
	}
	
	private IEnumerator CoordinateSyncTournaments(CoroutineCoordinator coordinator, Action<Error, TelratraTournament[]> callback)
	{
		SyncTournamentsData data = new SyncTournamentsData();
		data.Callback = callback;
		
		// Stage one: both schedule lookups run side by side; the yield waits until all of their
		// nested requests have answered.
		SynchronizeSchedule(TelratraTeamPlay.TournamentScheduleID, coordinator, data);
		SynchronizeSchedule(TelratraTeamPlay.NewScheduleID, coordinator, data);
		yield return null;
		
		// Stage two has to come after stage one, because "missing" means known to the save but not
		// returned by either schedule.
		FetchMissingTournaments(coordinator, data);
		yield return null;
		
		//throw away the ids of tournaments that don't exist
		if (data.InvalidTournamentIDs != null) {
			foreach (long invalidID in data.InvalidTournamentIDs) {
				SaveGame.GameData.TeamPlay.ForgetTournament(invalidID);
			}
		}
		
		//clear out the old tournaments and deliver the callback
		RemoveOldTournamentsAndDeliverCallback(data);
	}

	// synchronize the list of tournaments with all tournaments associated with the local player
	public void SynchronizeTournaments(Action<Error, TelratraTournament[]> callback)
	{		
		CoroutineCoordinator coordinator = new CoroutineCoordinator();
		coordinator.RunOperation(CoordinateSyncTournaments(coordinator, callback));
	}
	
	private void SynchronizeSchedule(long scheduleID, CoroutineCoordinator coordinator, SyncTournamentsData sync)
	{
		// Holds the count above zero until this schedule's own request has answered and queued its
		// tournament lists; it is balanced by the decrement in one of the two branches below.
		coordinator.OperationCount++;
		
		Session.TournamentScheduleFactory.Get(scheduleID, TeamPlaySession.NoTimeRequirement, null, delegate(Response<TournamentSchedule> response, TournamentSchedule schedule) {
			if (schedule == null) {
				Debug.Log("Unable to fetch schedule ID " + scheduleID + ": " + response.Error);
				sync.Error = response.Error;
				coordinator.OperationCount--;

			} else {

				TeamPlayCallback<Tournament[]> tourneyCallback = delegate(Response<Tournament[]> tournamentsResponse, Tournament[] tournaments) {
					if (tournaments == null) {
						if (tournamentsResponse != null) {
							sync.Error = tournamentsResponse.Error;
							Debug.Log("Couldn't get tournaments: " + tournamentsResponse.Error);
						}
					}
					else {
						foreach (Tournament tournament in tournaments) {
							if (tournament.PlayerClanID != 0 && tournament.State == TournamentState.Active) {
								JoinTournament(tournament, tournament.PlayerClanID);
							}
							
							sync.Tournaments.Add((TelratraTournament) tournament);
						}
					}					

					coordinator.OperationCount--;
				};

				// The increment is made before any list request is sent, so a callback that
				// answers early cannot bring the count to zero. Only the main tournament schedule
				// also fetches recent tournaments, so other schedules give back the unused slot.
				// For the main schedule the count goes +1, +3, three callbacks -1 each, then -1
				// after the requests are sent, which leaves it where it started.
				coordinator.OperationCount += 3;
				if(scheduleID == TelratraTeamPlay.TournamentScheduleID)
				{
					schedule.GetRecentTournaments(tourneyCallback);
				}
				else
				{
					coordinator.OperationCount--;
				}
				schedule.GetCurrentTournaments(tourneyCallback);
				schedule.GetUpcomingTournaments(tourneyCallback);
				
				coordinator.OperationCount--;
			}
		});
	}
	
	private void FetchMissingTournaments(CoroutineCoordinator coordinator, SyncTournamentsData sync)
	{
		HashSet<long> knownTournamentIDs = new HashSet<long>(from t in sync.Tournaments select t.TournamentID);
		
		foreach (long knownID in SaveGame.GameData.TeamPlay.KnownTournaments) {
			if (!knownTournamentIDs.Contains(knownID)) {
				coordinator.OperationCount++;
				
				// Gives each callback its own copy of the ID to record if the server reports the
				// tournament as not found.
				long myTournamentID = knownID; // this cannot be modified and is used in a callback below
				
				Session.TournamentFactory.Get(knownID, TeamPlaySession.NoTimeRequirement, null, delegate(Response<Tournament> response, Tournament possiblyEndedTournament) {
					if (possiblyEndedTournament != null) {
						sync.Tournaments.Add((TelratraTournament) possiblyEndedTournament);
					}
					else if (response.Error != null && response.Error.Type == ErrorType.TournamentsNotFound) {
						if (sync.InvalidTournamentIDs == null) {
							sync.InvalidTournamentIDs = new List<long>();
						}
						
						sync.InvalidTournamentIDs.Add(myTournamentID);
					}
			
					coordinator.OperationCount--;
				});
			}
		}
	}
	
	private void RemoveOldTournamentsAndDeliverCallback(SyncTournamentsData sync)
	{
		// clear out old tournaments
		DateTime currentDateTime = Rebar.Util.TimeUtil.BestGuessCurrentDateTime;
		List<TelratraTournament> keptTournaments = new List<TelratraTournament>();
		foreach (Tournament t in sync.Tournaments) {
			
			// joined tournaments are always kept
			if (SaveGame.GameData.TeamPlay.IsInTournament(t.TournamentID)) {
				// Joined tournaments are kept however long ago they ended, and are not remembered
				// again here.
				keptTournaments.Add((TelratraTournament) t);
				continue;
			}
	
			// For the last week, return for display purposes
			if ((currentDateTime - t.EndDate).TotalDays <= 7) {
				SaveGame.GameData.TeamPlay.RememberTournament(t.TournamentID);
				keptTournaments.Add((TelratraTournament) t);
				continue;
			}
			
			// Forget about this tournament forever
			SaveGame.GameData.TeamPlay.ForgetTournament(t.TournamentID);
		}
			
		// deliver callback with remaining tournaments
		if (sync.Callback != null) {
			// Any schedule or list error is still delivered along with whatever tournaments were
			// collected, so a caller can get both a partial list and an error.
			sync.Callback(sync.Error, keptTournaments.ToArray());
		}
	}
	
	// take care of any login callback stuff here
	public void LoginWithWaitDialog(Action callback)
	{
		if (Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.NoPlayer) {
			if (callback != null) {
				callback();
			}
			return;
		}
		
		ScenePrefabDialogMessage connectingMessage = new ScenePrefabDialogMessage("WaitDialog", delegate(GameObject loadedObject) {
			WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
			waitDialog.CancelButtonVisible = true;
			waitDialog.TitleText = "Team Play";
			waitDialog.Message = "Connecting...";
		});
		
		bool dismissed = false;
		// The dismiss flag lets the login callback tell whether the player cancelled the wait
		// dialog. In that case the login result is ignored and the caller's callback is never run.
		MessageQueue.GameMessages.QueueMessage(connectingMessage, delegate(MessageQueue.MessageResult result){
			dismissed = true;
		});

		object receipt = null;			
		Login(delegate(Error error) {
			NotificationCenter.DefaultCenter.RemoveObserver(receipt);
			
			if (dismissed) {
				return;
			}
			
			MessageQueue.GameMessages.Remove(connectingMessage, Dialog.Result.Dismissed);
			
			if (error != null) {
				// Each error type is shown to the player once; the caller's callback then runs
				// whether the login failed or succeeded.
				switch (error.Type) {				
				case ErrorType.DatabaseUnavailable:
				case ErrorType.TeamPlayUnavailable:
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("Team Play is temporarily unavailable. Please try again later.", "Error", "OK", null, null), null);
					break;
					
				case ErrorType.NetworkError:
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("Please check your internet connection and try again.", "Error", "OK", null, null), null);
					break;
					
				case ErrorType.PlayerNotFound:
					Debug.LogWarning("Player that we thought existed wasn't found.");
					break;
					
				case ErrorType.NoError:
					// nothing
					break;
					
				default:
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("An unexpected error occurred. (" + error.Type + ")", "Error", "OK", null, null), null);
					break;
				}
			
				if (callback != null)
					callback();
				
			} else {
				if (callback != null)
					callback();
			}
		});
	}
	
	public string CreateProfileData()
	{
		// Builds compact JSON by hand. For example, 1200 XP with trophies 5 and 9 held twice and
		// once gives {"xp":1200,"trphy":{"5":2,"9":1}}, and with no trophies it gives {"xp":1200}.
		StringBuilder sb = new StringBuilder("{\"xp\":");
		
		// The cast drops any fractional part of the experience value.
		sb.Append((int) SaveGame.GameData.PlayerAttributes.Experience);
		bool hasTrophies = false;
		
		// trophies
		Trophy[] trophies = Belvaren.Instance.Inventory.GetItems<Trophy>();
		foreach (Trophy trophy in trophies) {
			int trophyCount = SaveGame.Inventory[trophy.ID];
			// Trophies with a count of zero are left out, so the "trphy" object is opened only
			// when the first held trophy is found.
			if (trophyCount > 0) {
				if (!hasTrophies) {
					hasTrophies = true;
					sb.Append(",\"trphy\":{");
				}
				else {
					sb.Append(",");
				}
				
				sb.Append("\"");
				sb.Append(trophy.ID);
				sb.Append("\":");
				sb.Append(trophyCount);
			}
		}
							
		if (hasTrophies) {
			// The extra brace closes the trophy object as well as the outer object.
			sb.Append("}}");
		}
		else {
			sb.Append("}");
		}
		
		return sb.ToString();
	}

	public void UpdateProfileIfNecessary(TeamPlayCallback<LocalPlayer> callback, bool registerIfNecessary = true)
	{
		LocalPlayer localPlayer = Session.LocalPlayer;
		// Callers that pass registerIfNecessary false only push changes for a player the server
		// already knows; they never register a new one.
		if (localPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer && !registerIfNecessary)
			return;

		if (localPlayer.PlayerKey != PlayerKey)
			localPlayer.PlayerKey = PlayerKey;
		
		String profileData = CreateProfileData();
		// The profile is marked dirty only when the built JSON differs from what the player object
		// already holds, so repeated calls with no changes send nothing.
		if (localPlayer.ProfileData != profileData) {
			localPlayer.ProfileData = profileData;
			localPlayerDirty = true;
		}

		if (localPlayer.MainSocialNetwork != SocialNetwork.Facebook && !string.IsNullOrEmpty(IdentityProviderFacebook.Instance.Identity)) {
			localPlayer.MainSocialNetwork = SocialNetwork.Facebook;
			localPlayerDirty = true;
		}

		if (!string.IsNullOrEmpty(IdentityProviderFacebook.Instance.Identity) && localPlayer.GetSocialNetworkID(SocialNetwork.Facebook) != IdentityProviderFacebook.Instance.Identity) {
			localPlayer.SetSocialNetworkID(SocialNetwork.Facebook, IdentityProviderFacebook.Instance.Identity, true);
			localPlayerDirty = true;
		}

		List<FacebookFriendsList.Friend> friends = FacebookFriendsList.FriendsList;
		if (friends != null) {
			Session.LocalPlayer.SetFriends(SocialNetwork.Facebook, from f in friends select f.ID);			
			// The dirty flag is kept if already set; otherwise it follows whether the session
			// reports the friends list as changed.
			localPlayerDirty = localPlayerDirty || Session.LocalPlayer.GetNeedsToSetFriends(SocialNetwork.Facebook);
		}
		
		// A new player is registered even when nothing changed, provided registration is allowed.
		if (localPlayerDirty || (registerIfNecessary && localPlayer.RegistrationState == LocalPlayerRegistrationState.NewPlayer)) {
			TeamPlayCallback<LocalPlayer> fn = delegate(Response<LocalPlayer> response, LocalPlayer LocalPlayer) {
				if (response.Error == null) {
					Debug.Log("Update profile succeeded!");
					localPlayerDirty = false;
				} else {
					// don't care
					Debug.LogError("response = " + response);
				}
				
				if (callback != null) {
					callback(response, LocalPlayer);
				}
			};
			
			// Register sends the current PlayerKey; an existing player gets a profile update
			// instead.
			if (localPlayer.RegistrationState == LocalPlayerRegistrationState.NewPlayer) {
				localPlayer.Register(PlayerKey, fn);
			}
			else {
				localPlayer.UpdateProfile(fn);
			}
		}
		else if (callback != null) {
			Debug.Log("Not necessary to update profile");
			// The callback is still run so callers can continue; a null response means no request
			// was sent.
			callback(null, localPlayer);
		}
	}
	
	class PointSubmission {
		public ulong ClanID;
		public int Points;
		public DateTime SubmissionTime;
		
		public PointSubmission (int points, ulong clanID, DateTime submissionTime)
		{
			Points = points;
			ClanID = clanID;
			SubmissionTime = submissionTime;
		}
		
		/// <summary>
		/// How many of our points were submitted for the specified tournament?
		/// </summary>
		public int PointsForTournament(Tournament tournament) {
			// Points count only for a tournament that was running when they were earned and for
			// the same clan. For example, 50 points earned between a tournament's start and end
			// with a matching clan give 50; earned after its end, or for another clan, they give
			// 0.
			if (tournament.EndDate < SubmissionTime || SubmissionTime < tournament.StartDate || tournament.PlayerClanID != ClanID) {
				return 0;
			}
			
			return Points;
		}
	}
	
	public void SubmitPoints(int points)
	{
		// Nothing to submit
		if (points == 0 && Submissions.Count == 0) {
			return;
		}

		if (SaveGame.GameData.TeamPlay.PlayerID == 0) {
			return;
		}
		
		// submit points for the currently selected team
		ulong clanID = TeamFactory.TelratraTeamIdentifierToClanID(SaveGame.GameData.PlayerTeamIdentifier);
		
		// Create a submission for any new points
		if (points > 0) {
			// The points are stamped with the current time so each tournament later counts them
			// only if it was running at that moment.
			Submissions.Add(new PointSubmission(points, clanID, Rebar.Util.TimeUtil.BestGuessCurrentDateTime));
		}
		
		// If somehow we're not registered, submit the scores after we attempt to login
		LocalPlayerRegistrationState localPlayerRegistration = Session.LocalPlayer.RegistrationState;
		if (localPlayerRegistration == LocalPlayerRegistrationState.NoPlayer) {
			// The points stay queued; after a successful login, SubmitPoints(0) sends them.
			Login(delegate(Error error) {
				if (error == null) {
					SubmitPoints(0);
				}
			});
			return;
		}
		
		// If points are currently being submitted, don't start a new submission operation (any points we gained will be submitted when the current operation finishes)
		if (submitting) {
			return;
		}
		
		if (SaveGame.GameData.TeamPlay.PlayerID == 0)
		{
			Debug.Log("User is not signed into team play");
			PointsSubmissionFinished(false, null, null);
			return;
		}
		
		submitting = true;

		CoroutineCoordinator coordinator = new CoroutineCoordinator();
		coordinator.RunOperation(FetchTournamentsAndSubmitScores(coordinator));
	}
	
	// Fetches every tournament the player is in, then submits the queued points to each of them.
	IEnumerator FetchTournamentsAndSubmitScores(CoroutineCoordinator coordinator)
	{
		bool error = false;
		List<Tournament> tournaments = new List<Tournament>();
		
		// The tournaments the player is in (TournamentData; the old Tournaments list is only read when loading old saves).
		foreach (long tournamentID in SaveGame.GameData.TeamPlay.KnownTournaments.Where(SaveGame.GameData.TeamPlay.IsInTournament).ToList())
		{
			// Gives each fetch callback its own copy of the ID for the error log.
			long myTournamentID = tournamentID; // this cannot be modified and is used in a callback below
			
			// fetch tournament
			coordinator.OperationCount++;
			Session.TournamentFactory.Get(tournamentID, TeamPlaySession.NoTimeRequirement, null, delegate(Response<Tournament> response, Tournament tournament) {
				if (tournament == null) {
					error = true;
					Debug.LogError("Unable to fetch tournament ID " + myTournamentID + ": " + response.Error);
				}
				else {
					tournaments.Add(tournament);
				}
				
				coordinator.OperationCount--;
			});
		}
		
		// When all tournaments are fetched, submit points to them all
		yield return null;
		
		// Snapshot of the queue: PointsSubmissionFinished later removes only these entries, so
		// points queued during this run stay behind.
		List<PointSubmission> pointsSubmitted = new List<PointSubmission>(Submissions);
		bool submittedAny = false;
		Dictionary<Tournament, int> pointsSubmittedToEachTournament = new Dictionary<Tournament, int>();
		foreach (Tournament tournament in tournaments) {
			foreach (PointSubmission submission in pointsSubmitted) {
				int pointsForTournament = submission.PointsForTournament(tournament);
				// Don't submit 0 points (it's harmless but unnecessary)
				if (pointsForTournament <= 0) {
					continue;
				}
				
				coordinator.OperationCount++;
				// The score key is derived from the tournament, its seed, the clan, the player and
				// the exact point amount, so it has to be computed for each submission.
				int scoreKey = SessionData.CalculateScoreKey(tournament.TournamentID, tournament.ScoreSeed, submission.ClanID, SaveGame.GameData.TeamPlay.PlayerID, (ulong) pointsForTournament);			

				const int SCORE_TYPE_USER_NONE = 0x42734bb1;
				
				int pointsSubmittedToTournament = pointsForTournament;
				
				tournament.SubmitScore(submission.ClanID, pointsForTournament, SCORE_TYPE_USER_NONE, scoreKey, delegate(Response<Tournament> response, Tournament updatedTournament) {				
					if (updatedTournament != null && !updatedTournament.Registered) {
						Debug.LogWarning("Tournament returned by SubmitScore does not show the player as registered.");
					}
				
					if (response.Error != null) {
						Debug.LogError("Error submitting points: SubmitScore(tournament=" + tournament.TournamentID + "; score=" + pointsForTournament + "; scoreKey = " + scoreKey + "): " + response.Error);
					}
					else {
						// Keyed by the tournament object the server returned; this map becomes the
						// payload of the points-submitted notification.
						pointsSubmittedToEachTournament[updatedTournament] = pointsSubmittedToTournament;
						submittedAny = true;
					}

					coordinator.OperationCount--;
				});
			}

			// Waits until all submissions to this tournament have answered before moving on to the
			// next tournament.
			yield return null;
		}
		
		// A failed fetch counts as failure only when nothing was submitted at all; any success
		// reports the whole snapshot as submitted.
		if (error && !submittedAny)
		{
			Debug.LogError("Unable to submit points");
			
			PointsSubmissionFinished(false, null, null);
		}
		else
		{
			PointsSubmissionFinished(true, pointsSubmitted, pointsSubmittedToEachTournament);
		}
	}
	
	void PointsSubmissionFinished(bool submitted, List<PointSubmission> pointsSubmitted, Dictionary<Tournament, int> pointsSubmittedToEachTournament)
	{
		submitting = false;
		
		if (!submitted) {
			// On failure the whole queue is thrown away, including points added while the run was
			// in flight.
			Submissions.Clear();
			Debug.Log("Points submission finished: not submitting");
		}
		else {
			// Remove submissions as they are successfully submitted
			Submissions.RemoveAll(delegate (PointSubmission s) {
				return pointsSubmitted.Contains(s);
			});
			
			Debug.Log("Successfully submitted points!");
			LastUserPointSubmission = Rebar.Util.TimeUtil.BestGuessCurrentDateTime;
			
			NotificationCenter.DefaultCenter.PostNotification(TeamPlay.PointsSubmittedNotification, this, new Dictionary<string, object>() {
				{ TournamentsToPointsKey, pointsSubmittedToEachTournament }
			});
			
			// If anything's left unsubmitted, submit it again! (this may have been submitted concurrently with the submitting we just did.)
			if (Submissions.Count > 0) {
				// Starts another run for points queued while this run was in flight; submitting
				// has already been cleared above, so it is not blocked.
				SubmitPoints(0);
			}
		}
	}

	public static bool CanPlayTeamPlay(SaveGame saveGame)
	{
		foreach (SeasonData season in saveGame.GameData.Seasons.Values) {
			// Team Play is open once any season is past the first or any series has reached the
			// unlock level.
			if (season.SeasonNumber > 0 || season.SeriesNumber >= LadderController.TeamPlayUnlocked) {
				return true;
			}
		}
		
		return false;
	}
}
