/*
 * Runs the team play scene. It picks which content displayer is active, keeps a back stack of
 * screens, and tracks the selected tournament and a count of pending loads. It also drives the
 * join and play buttons and switching between seasons. Screens pass through SetDisplayedScreen,
 * which finds the aspect for the content type, hides the previous displayer if it differs, and
 * asks the new one to display. The Tournament and DataLoading setters post notifications that
 * displayers such as the profile screen observe. Start loads shared logos, then either shows an
 * ended tournament handed in through LoadScene or, when signed in with Facebook, fetches the
 * schedule and current tournament.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeamPlaySceneController : SceneController
{
	public const string LoadedNotification = "TeamPlaySceneLoaded";
	public const string TournamentChangedNotification = "TournamentChanged";
	public const string DataLoadingChangedNotification = "DataLoadingChanged";
	// For passing userInfo to LoadScene(). The ended tournament to display.
	public const string EndedTournamentToDisplayKey = "EndedTournamentToDisplay";

	public TeamPlayCurrentSeasonCountdown Countdown;
	
	public TeamPlayDialogFlow TeamPlayDialogs;
	
	/// <summary>
	/// Pairs a content type with the displayer that renders it. FindAspect selects one by type.
	/// </summary>
	[Serializable]
    public class TeamPlayAspect : GenericAspect<TeamPlayContentScreen.Type>
	{
		public TeamPlayContentScreenDisplayer Displayer;
	}
	public TeamPlayAspect[] Aspects;
	/// <summary>
	/// Null until the first screen is shown.
	/// </summary>
	TeamPlayAspect ActiveAspect;
	
	public NinePointButton JoinSeasonButton;
	public NinePointButton PlayButton;
	public TextBox DisplayedSeason;
	
	TeamPlayContentScreen displayedScreen;
	/// <summary>
	/// The setter clears the back stack, so tab switches start a fresh history, while PushScreen
	/// keeps it.
	/// </summary>
	public TeamPlayContentScreen DisplayedScreen
	{
		get
		{
			return displayedScreen;
		}
		set
		{
			screenStack.Clear();
			SetDisplayedScreen(value);
		}
	}
	
	/// <summary>
	/// HideContent is called only when the displayer changes. Going from one profile to another
	/// reuses the same displayer, whose DisplayContent handles the switch.
	/// </summary>
	void SetDisplayedScreen(TeamPlayContentScreen newScreen)
	{
		displayedScreen = newScreen;
		
		TeamPlayContentScreenDisplayer lastDisplayer = null;
		if (ActiveAspect != null)
		{
			lastDisplayer = ActiveAspect.Displayer;
		}
		ActiveAspect = TeamPlayAspect.FindAspect<TeamPlayAspect>(Aspects, displayedScreen.ContentType);
		if (ActiveAspect.Displayer != lastDisplayer && lastDisplayer != null)
		{
			lastDisplayer.HideContent();
		}
		ActiveAspect.Use();
		ActiveAspect.Displayer.DisplayContent(displayedScreen);
	}

	/// <summary>
	/// Screens to return to, with the most recent last.
	/// </summary>
	List<TeamPlayContentScreen> screenStack = new List<TeamPlayContentScreen>();
	public void PushScreen(TeamPlayContentScreen newScreen)
	{
		if (displayedScreen != null)
		{
			screenStack.Add(displayedScreen);
		}
		SetDisplayedScreen(newScreen);
	}
	/// <summary>
	/// Does nothing on an empty stack. For example, TeamRankings, then push MyProfile, then push
	/// Profile leaves the stack as [TeamRankings, MyProfile]. A pop then shows MyProfile and leaves
	/// [TeamRankings].
	/// </summary>
	public void PopScreen()
	{
		if (screenStack.Count > 0)
		{
			SetDisplayedScreen(screenStack[screenStack.Count-1]);
			screenStack.RemoveAt(screenStack.Count-1);
		}
	}

	/// <summary>
	/// Null until the prefab load in Start has run its callback.
	/// </summary>
	public TeamLogos TeamLogos { get; private set; }

	protected override string NotificationName 
	{
		get 
		{
			return LoadedNotification;
		}
	}

	bool displayingCurrentSeason;
	/// <summary>
	/// The setter also rewrites the season label.
	/// </summary>
	bool DisplayingCurrentSeason
	{
		get
		{
			return displayingCurrentSeason;
		}
		set
		{
			displayingCurrentSeason = value;
			DisplayedSeason.Text = displayingCurrentSeason ? "Current Season" : "Last Season";
		}
	}
	
	// This is the Tournament sent down with the scene load. If the player has lost all their data,
	// we need to show them the most recent season and give them a chance to join it, and fly out the
	// intro overlays.
	public TelratraTournament endedTournamentToDisplayOnStart;

	TelratraTournament tournament;
	/// <summary>
	/// Notifies only when the reference changes, so setting the same tournament twice posts once.
	/// </summary>
	public TelratraTournament Tournament
	{
		get
		{
			return tournament;
		}
		private set
		{
			if (value != tournament)
			{
				tournament = value;
				NotificationCenter.DefaultCenter.PostNotification(TournamentChangedNotification, this);
			}
		}
	}
	
	/// <summary>
	/// The label line must follow the DisplayingCurrentSeason assignment, whose setter writes "Last
	/// Season" first. Both buttons are hidden.
	/// </summary>
	public void DisplayEndedTournament(TelratraTournament tournament)
	{
		DisplayingCurrentSeason = false;
		DisplayedSeason.Text = "Ended Season";
		PlayButton.gameObject.SetActive(false);
		JoinSeasonButton.gameObject.SetActive(false);
		
		Tournament = tournament;
		
		// If the active signup popup is the TP intro, get rid of that.
		GameObject signupPopup = GameObject.Find("3TeamPlaySignup(Clone)");
		if (signupPopup != null)
		{
			Destroy(signupPopup);
		}
	}

	int dataLoading = 0;
	/// <summary>
	/// Posts only on moves to or from zero. For example, 0→1 posts, 1→2 and 2→1 stay silent, and
	/// 1→0 posts, so observers read the value to learn the state.
	/// </summary>
	public int DataLoading
	{
		get
		{
			return dataLoading;
		}
		set
		{
			if (dataLoading != value)
			{
				bool sendNotification = (value == 0 || dataLoading == 0);
				dataLoading = value;
				if (sendNotification)
				{
					NotificationCenter.DefaultCenter.PostNotification(DataLoadingChangedNotification, this);
				}
			}
		}
	}
	
	void Start()
	{
		// Load the UI prefabs used by team displays -- flags and profile images.
		PrefabLoader.Load("CommonTeamResources", delegate(GameObject go)
		{
			// Keeps a live instance so the TeamLogos component stays in the scene.
			go = Instantiate(go) as GameObject;
			TeamLogos = go.GetComponent<TeamLogos>();
		}, false);

		if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer)
		{
			TeamPlayDialogs.ShowTeamPlayIntro();
		}
		DisplayingCurrentSeason = true;
		JoinSeasonButton.Disabled = true;
		PlayButton.gameObject.SetActive(false);

		// If the player has no auth/TP data, and they have a Facebook account, we want
		// to allow them to log in and get their auth/TP data back.
		if (endedTournamentToDisplayOnStart != null)
		{
			DisplayEndedTournament(endedTournamentToDisplayOnStart);
		}
		else if (IdentityProviderFacebook.Instance.Authenticated)
		{
			// A single increment, undone either on the null-schedule branch or inside the
			// tournaments callback.
			DataLoading++;
			SaveGame.TeamPlay.Session.TournamentScheduleFactory.Get(TelratraTeamPlay.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, delegate (Response<TournamentSchedule> response, TournamentSchedule schedule)
			{
				// The scene may already be destroyed when the response arrives.
				if (!this)
					return;
				if (schedule == null)
				{
					DataLoading--;
					// The error is shown only if no other message is waiting in the active queue.
					if (MessageQueue.ActiveQueue == null || !MessageQueue.ActiveQueue.HasQueuedMessages)
					{
						DisplayTeamPlayError(response, "Season schedule not found.");
					}
				}
				else
				{
					schedule.GetCurrentTournaments(delegate (Response<Tournament[]> tournamentResponse, Tournament[] tournaments)
					{
						if (!this)
							return;
						DataLoading--;
						// The first entry counts as current. A null or empty array gives null,
						// which clears Tournament and leaves the buttons unchanged.
						Tournament currentTournament = tournaments == null || tournaments.Length == 0 ? null : tournaments[0];
						ConfigureForTournament(true, currentTournament);
						// A registered player not yet in this season is taken straight to the join
						// flow.
						if (currentTournament != null && !currentTournament.Registered
						    && SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
						{
							TeamPlayDialogs.JoinTeam(false);
						}
					});
				}
			});
		}

		// Runs right away, before any fetch above completes, and clears the back stack.
		DisplayedScreen = new TeamPlayContentScreen(TeamPlayContentScreen.Type.TeamRankings, null);
	}

	/// <summary>
	/// A non-null userInfo clears pending dialogs and reads the ended tournament, which defaults to
	/// null.
	/// </summary>
	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		if (userInfo != null)
		{
			TeamPlayDialogs.TeamPlayDialogQueue.Clear();
			endedTournamentToDisplayOnStart = userInfo.Get<TelratraTournament, string, object>(EndedTournamentToDisplayKey, null);
		}
	}
	
	/// <summary>
	/// Each missing button is logged and skipped, so the other one is still updated.
	/// </summary>
	public void UpdateJoinButtonAfterJoiningTournament()
	{
		if (JoinSeasonButton == null || JoinSeasonButton.gameObject == null)
		{
			Debug.LogError("JoinSeasonButton (or the associated gameObject) is null when it shouldn't be. Ignoring.");
		}
		else
		{
			JoinSeasonButton.gameObject.SetActive(false);
		}
		
		if (PlayButton == null || PlayButton.gameObject == null)
		{
			Debug.LogError("PlayButton (or the associated gameObject) is null when it shouldn't be. Ignoring.");
		}
		else
		{
			PlayButton.gameObject.SetActive(true);
		}
	}
	
	public void UpdateJoinButtonAfterCancelling()
	{
		JoinSeasonButton.gameObject.SetActive(true);
		JoinSeasonButton.Disabled = false;
		PlayButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Reloading TeamPlay with null userInfo drops the ended tournament, so the reload shows the
	/// normal view.
	/// </summary>
	public override void NavigateBack()
	{
		if (endedTournamentToDisplayOnStart != null)
		{
			SceneLoadHelper.LoadWithBusyIndicator("TeamPlay", LoadedNotification, SaveGame, null);
		}
		else
		{
			SceneLoadHelper.LoadWithBusyIndicator("MainMenu", "MainMenuLoaded", SaveGame, null);
		}
	}
	
	/// <summary>
	/// The countdown and buttons are touched only for a non-null current season. Tournament is
	/// assigned in every case, including null and previous seasons.
	/// </summary>
	void ConfigureForTournament(bool currentTournament, Tournament tournament)
	{
		if (currentTournament && tournament != null)
		{
			Countdown.ConfigureForTournament(tournament);
			
			JoinSeasonButton.gameObject.SetActive(!tournament.Registered);
			PlayButton.gameObject.SetActive(tournament.Registered);
		}
		Tournament = (TelratraTournament)tournament;
	}
	
	/// <summary>
	/// The DataLoading increment is undone by LoadScheduleOrStopLoading when no schedule exists, or
	/// otherwise in the callback. A missing season shows an error and still clears Tournament.
	/// </summary>
	public void NextSeason()
	{
		DisplayingCurrentSeason = true;
		DataLoading++;
		LoadScheduleOrStopLoading((schedule) =>
		{
			schedule.GetCurrentTournaments(delegate(Response<Tournament[]> tournamentResponse, Tournament[] tournaments)
			{
				DataLoading--;
				Tournament currentTournament = tournaments == null || tournaments.Length == 0 ? null : tournaments[0];
				if (currentTournament == null)
				{
					DisplayTeamPlayError(tournamentResponse, "There is no current season.");
				}
				ConfigureForTournament(true, currentTournament);
			});
		});
	}
	
	/// <summary>
	/// Passes false, so the countdown and buttons keep their current-season state.
	/// </summary>
	public void PreviousSeason()
	{
		DisplayingCurrentSeason = false;
		DataLoading++;
		LoadScheduleOrStopLoading((schedule) =>
		{
			schedule.GetRecentTournaments(delegate (Response<Tournament[]> tournamentResponse, Tournament[] tournaments)
			{
				DataLoading--;
				Tournament previousTournament = tournaments == null || tournaments.Length == 0 ? null : tournaments[0];
				if (previousTournament == null)
				{
					DisplayTeamPlayError(tournamentResponse, "There is no previous season.");
				}
				ConfigureForTournament(false, previousTournament);
			});
		});
	}

	public void Join() 
	{
		if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
			TeamPlayDialogs.ShowTeamPlayIntro();
		} else {
			TeamPlayDialogs.JoinTeam (false);
		}
	}
	/// <summary>
	/// Does nothing for unregistered players. If this season's team differs from the selected team,
	/// a confirmation is shown first, and only Yes switches the team and loads the ladder.
	/// </summary>
	public void Play()
	{
		if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
		{
			int teamPlayTeamIdentifier = TeamFactory.ClanIDIdentifierToTelratraTeam(SaveGame.GameData.TeamPlay.ClanID);
			if(teamPlayTeamIdentifier != SaveGame.GameData.PlayerTeamIdentifier) 
			{
				MessageQueue.GameMessages.QueueMessage(new DialogMessage("Since you selected the " + Team.GetTeam(teamPlayTeamIdentifier).Name + " this season, your currently selected team will be changed to the " + Team.GetTeam(teamPlayTeamIdentifier).TeamName + ".", "Notice",
				                                                         "OK", "Cancel", null),
				                                       delegate (MessageQueue.MessageResult result)
				{
					if (result.Result == Dialog.Result.Yes)
					{
						SaveGame.GameData.SetPlayerTeamIdentifier(teamPlayTeamIdentifier);
						SceneLoadHelper.LoadWithBusyIndicator("LadderScene", "LadderSceneLoaded", SaveGame, null);
					}
				});
			} 
			else
			{
				SceneLoadHelper.LoadWithBusyIndicator("LadderScene", "LadderSceneLoaded", SaveGame, null);
			}
		}
	}
	
	/// <summary>
	/// Tabs reset the back stack, while DisplayProfile pushes onto it.
	/// </summary>
	public void DisplayTeamsTab()
	{
		DisplayedScreen = new TeamPlayContentScreen(TeamPlayContentScreen.Type.TeamRankings, null);
	}
	
	public void DisplayLeagueMVPsTab()
	{
		DisplayedScreen = new TeamPlayContentScreen(TeamPlayContentScreen.Type.LeagueMVPs, null);
	}

    public void DisplayProfile()
	{
		PushScreen(new TeamPlayContentScreen(TeamPlayContentScreen.Type.MyProfile, null));
    }

	/// <summary>
	/// With no error in the response, the caller's text is used, or a generic line if that is null.
	/// Otherwise the error type picks the text, with DatabaseUnavailable and TeamPlayUnavailable
	/// sharing one message and unknown types showing their name.
	/// </summary>
	public void DisplayTeamPlayError(Response response, string messageForNoError)
	{
		Debug.LogWarning("Displaying a team play error for response: " + response);
		string error;
		if (response == null || response.Error == null)
		{
			if (messageForNoError == null)
			{
				error = "An unspecified error has occurred."; 
			}
			else
			{
				error = messageForNoError;
			}
		}
		else
		{
			switch (response.Error.Type)
			{
			case ErrorType.NetworkError:
				error = "Please check that you are connected to the internet and try again."; break;
			case ErrorType.DatabaseUnavailable:
			case ErrorType.TeamPlayUnavailable:
				error = "Team Play is temporarily unavailable. Please try back later."; break;
			case ErrorType.TournamentsNotFound:
				error = "The season couldn't be found."; break;
			case ErrorType.TournamentClosed:
				error = "The season has ended."; break;
			case ErrorType.TournamentFull:
				error = "The season is full; no more players may join."; break;
			case ErrorType.PlayerAlreadyInTournament:
				error = "You have already joined a team this season"; break;
			default:
				error = "An unexpected error occurred (" + response.Error.Type + ")"; break;
			}
		}

		MessageQueue.GameMessages.QueueMessage(new DialogMessage(error, "Error", "OK", null, null), null);
    }

	/// <summary>
	/// The caller must have raised DataLoading first. On a missing schedule this lowers it and
	/// shows an error; otherwise the action must lower it.
	/// </summary>
	public void LoadScheduleOrStopLoading(Action<TournamentSchedule> action)
	{
		SaveGame.TeamPlay.Session.TournamentScheduleFactory.Get(TelratraTeamPlay.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, delegate (Response<TournamentSchedule> response, TournamentSchedule schedule)
		{
			if (schedule == null)
			{
				DataLoading--;
				DisplayTeamPlayError(response, "The Team Play season schedule does not exist.");
			}
			else
			{
				action(schedule);
			}
		});
	}

	/// <summary>
	/// Dialogs queued while the main content is hidden are held back by disabling the queue.
	/// </summary>
	public override bool MainContentHidden
	{
		get
		{
			return base.MainContentHidden;
		}
		set
		{
			base.MainContentHidden = value;
			TeamPlayDialogs.TeamPlayDialogQueue.Disabled = value;
		}
	}

	public void LoginButtonHit()
	{
		FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, MessageQueue.GameMessages);
	}
}
