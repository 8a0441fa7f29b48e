/*
 * Hosts the tournament standings scene and routes each TournamentContentScreen to the displayer of
 * the aspect registered for its content type. LoadScene reads a tournament and an optional player
 * from the dictionary built by Settings. Start then opens that player's profile, or else shows
 * team rankings and, when no tournament was given, logs in and fetches the current one. Screens
 * opened with PushScreen are stacked so that NavigateBack can return to them, while assigning
 * DisplayedScreen clears the stack; backing out with an empty stack loads the home scene. A change
 * of Tournament posts TournamentChangedNotification with this controller as sender.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TournamentStandingsSceneController : TournamentSceneController
{
	/// <summary>
	/// Pairs a content type with the displayer that renders screens of that type.
	/// </summary>
	[Serializable]
	public class TournamentAspect : GenericAspect<TournamentContentScreen.Type>
	{
		public TournamentContentScreenDisplayer Displayer;
	}

	public const string LoadedNotification = "TournamentStandingsSceneLoaded";
    public const string TournamentChangedNotification = "TournamentChanged";

	public const string TournamentKey = "Tournament";
	public const string PlayerKey = "Player";
    // userInfo: PlayerKey => Player to select profile for, TournamentKey => Tournament

	public TournamentAspect[] Aspects;
	/// <summary>
	/// Aspect of the current screen; null before the first screen is shown.
	/// </summary>
	private TournamentAspect ActiveAspect;

	public Button PlayButton;
	public Text TournamentName;

	private TournamentContentScreen displayedScreen;
	/// <summary>
	/// Set by LoadScene; when non-null, Start opens this player's profile instead of the rankings.
	/// </summary>
	private Rebar.Sauron.TeamPlay.Player PlayerToDisplayOnLoad;

	protected override string NotificationName { get { return LoadedNotification; } }

	/// <summary>
	/// Builds the userInfo that LoadScene reads; the player entry may be null.
	/// </summary>
	public static Dictionary<string, object> Settings(Tournament tournament, Rebar.Sauron.TeamPlay.Player playerToDisplayProfile = null)
	{
		return new Dictionary<string, object>
		{
			{ TournamentKey, tournament },
			{ PlayerKey, playerToDisplayProfile }
		};
	}

    public TournamentContentScreen DisplayedScreen
    {
        get { return displayedScreen; }
		set
		{
			// Direct assignment starts navigation afresh, so tab switches leave nothing to go back
			// to.
			this.screenStack.Clear();
			SetDisplayedScreen(value);
		}
    }

	/// <summary>
	/// Finds the aspect for the screen's type and hides the previous displayer only when a
	/// different displayer takes over. A displayer reused for consecutive screens just gets
	/// DisplayContent again.
	/// </summary>
	private void SetDisplayedScreen(TournamentContentScreen newScreen)
	{
		this.displayedScreen = newScreen;
		TournamentContentScreenDisplayer previousDisplayer = null;
		if (ActiveAspect != null)
			previousDisplayer = ActiveAspect.Displayer;
		// The result is used without a null check, so every content type shown needs an entry in
		// Aspects.
		ActiveAspect = GenericAspect<TournamentContentScreen.Type>.FindAspect<TournamentAspect>(this.Aspects, this.displayedScreen.ContentType);
		if (ActiveAspect.Displayer != previousDisplayer && previousDisplayer != null)
			previousDisplayer.HideContent();
		ActiveAspect.Use();
		ActiveAspect.Displayer.DisplayContent(this.displayedScreen);
	}

	private List<TournamentContentScreen> screenStack = new List<TournamentContentScreen>();

	public void PushScreen(TournamentContentScreen newScreen)
	{
		// Nothing is pushed for the very first screen, so backing out of it leaves the scene.
		if (this.displayedScreen != null)
			this.screenStack.Add(this.displayedScreen);
		this.SetDisplayedScreen(newScreen);
	}

	public void PopScreen()
	{
		this.NavigateBack();
	}

    public TelratraTournament Tournament
	{
		get { return this.tournament; }
		private set
		{
			// Posts the notification and sets the title only when the reference actually changes.
			if (value != this.tournament)
			{
				this.tournament = value;
				this.TournamentName.text = this.tournament.Name;
                NotificationCenter.DefaultCenter.PostNotification(TournamentChangedNotification, this);
			}
		}
	}
	private TelratraTournament tournament;

	/// <summary>
	/// Hides Play, sets the tournament (which posts the change) and destroys a signup popup found
	/// by object name, if there is one.
	/// </summary>
	public void DisplayEndedTournament(TelratraTournament tournament)
	{
        PlayButton.gameObject.SetActive(false);
		this.Tournament = tournament;
        GameObject popup = GameObject.Find( "3TeamPlaySignup(Clone)" );

        if( popup != null )
        {
            UnityEngine.Object.Destroy( popup );
        }
	}

	void Start()
	{
        // Play stays hidden until ConfigureForTournament sees a registered tournament.
        this.PlayButton.gameObject.SetActive(false);
		if (this.Tournament != null)
			this.ConfigureForTournament(this.Tournament);
		if (PlayerToDisplayOnLoad != null) {
			// Assigning DisplayedScreen clears the stack, so Back from this profile goes to the
			// home scene.
			this.DisplayedScreen = TournamentContentScreen.ProfileScreen(this.PlayerToDisplayOnLoad.PlayerID);
			TournamentName.text = this.PlayerToDisplayOnLoad.Name + "'S PROFILE";
			NotificationCenter.DefaultCenter.AddObserver(this.UpdateTournamentNameFromPlayerName, "TeamPlayNameChangeDialogNameChanged");
		}
		else
		{
			if (this.Tournament == null)
			{
	            Debug.Log("No Tournament provided to TournamentStandingsScene. Fetching current tournament.");
	            this.DataLoading++;
				// The chain runs login, then schedule, then current tournaments. Each path that
				// reaches a live controller ends with exactly one DataLoading decrement.
				this.SaveGame.TeamPlay.Login(delegate(Error error)
				{
					// For a Unity object, !this is true once it is destroyed, so callbacks
					// arriving after the scene closes do nothing.
					if (!this)
						return;
					if (error == null)
						this.SaveGame.TeamPlay.Session.TournamentScheduleFactory.Get(TelratraTeamPlay.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, delegate(Response<TournamentSchedule> response, TournamentSchedule schedule)
						{
							if (!this)
								return;
							if (schedule == null)
							{
								this.DataLoading--;
								// The schedule error is shown only when no other messages are
								// queued.
								if (MessageQueue.ActiveQueue == null || !MessageQueue.ActiveQueue.HasQueuedMessages)
									this.DisplayTeamPlayError(response, "Season schedule not found.");
							}
							else
							{
								schedule.GetCurrentTournaments(delegate(Response<Tournament[]> tournamentsResponse, Tournament[] tournaments)
								{
									if (!this)
										return;
									this.DataLoading--;
									// Uses the first current tournament, or null when there are
									// none.
									var tourney = tournaments == null || tournaments.Length == 0 ? null : tournaments[0];
									this.ConfigureForTournament(tourney);
								});
							}
						});
					else
					{
						this.DataLoading--;
	                    this.DisplayTeamPlayError(error);
					}
				});
			}
            // Rankings show at once; a tournament fetched later is announced through
            // TournamentChangedNotification.
            this.DisplayedScreen = new TournamentContentScreen(TournamentContentScreen.Type.TeamRankings);
        }
	}

	public void UpdateTournamentNameFromPlayerName(Notification note)
	{
		if (TournamentName && PlayerToDisplayOnLoad != null)
		{
			this.TournamentName.text = this.PlayerToDisplayOnLoad.Name + "'S PROFILE";
		}
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// Runs before Start, so setting Tournament here already posts the change and sets the title.
	/// </summary>
	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);
        if (userInfo != null)
        {
			// Missing keys give null.
			this.Tournament = userInfo.Get<TelratraTournament, string, object>(TournamentKey, null);
			this.PlayerToDisplayOnLoad = userInfo.Get<Rebar.Sauron.TeamPlay.Player, string, object>(PlayerKey, null);
        }
	}

	public override void NavigateBack()
	{
		if (this.screenStack.Count > 0)
		{
			// The screen is shown before it is removed; SetDisplayedScreen does not touch the
			// stack, so the screen is not pushed again.
			this.SetDisplayedScreen(this.screenStack[this.screenStack.Count - 1]);
			this.screenStack.RemoveAt(this.screenStack.Count - 1);
			return;
		}
		SceneLoadHelper.LoadWithBusyIndicator("TournamentHomeScene", TournamentHomeSceneController.LoadedNotification, this.SaveGame);
	}

    /// <summary>
    /// Shows Play only for a registered tournament; a tournament that is not a TelratraTournament
    /// becomes null.
    /// </summary>
    private void ConfigureForTournament(Tournament tournament)
    {
        if (tournament != null)
        {
            this.PlayButton.gameObject.SetActive(tournament.Registered);
        }
		this.Tournament = tournament as TelratraTournament;
    }

    /// <summary>
    /// Works only with a tournament and an existing registered player; it syncs the saved team to
    /// the tournament clan before loading the ladder.
    /// </summary>
    public void Play()
    {
		var myTournament = Tournament;
        if (myTournament != null && SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
        {
            var clanIndex = TeamFactory.ClanIDIdentifierToTelratraTeam(Tournament.PlayerClanID);
            if (clanIndex != this.SaveGame.GameData.PlayerTeamIdentifier)
            {
                this.SaveGame.GameData.SetPlayerTeamIdentifier(clanIndex);
            }
			SceneLoadHelper.LoadWithBusyIndicator( "LadderScene", "LadderSceneLoaded", this.SaveGame );
		}
    }

	/// <summary>
	/// Each tab toggle changes screen only when it turns on; the matching off event is ignored.
	/// </summary>
	public void SetTeamsTabDisplayed(bool displayed)
	{
		if (displayed)
            DisplayedScreen = new TournamentContentScreen(TournamentContentScreen.Type.TeamRankings);
	}

    public void SetFriendsTabDisplayed(bool displayed)
    {
        if (displayed)
            DisplayedScreen = new TournamentContentScreen(TournamentContentScreen.Type.FriendRankings);
    }

    public void SetLeagueMVPsTabDisplayed(bool displayed)
	{
		if (displayed)
            DisplayedScreen = new TournamentContentScreen(TournamentContentScreen.Type.LeagueMVPs);
	}

	public void DisplayProfile()
	{
		// Pushed rather than assigned, so Back returns to the current tab.
		this.PushScreen(new TournamentContentScreen(TournamentContentScreen.Type.MyProfile));
	}
}
