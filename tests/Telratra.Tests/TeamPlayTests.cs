using Facebook.Unity;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using Xunit;
using PlayerHost;
using Object = UnityEngine.Object;

/// <summary>
/// Team play points (J23) and tournaments (J24) from the start: the start hands the code's own TestTeamPlayServer to
/// the game's team-play session (the design console's "Use Test Team Play Server"), which answers from what it holds.
/// </summary>
public class TeamPlayTests : EngineTest
{
	SaveGame save;

	/// <summary>Starts the game to the main menu, with team play unlocked (as the ladder unlocks it) and a team chosen: the menu, shown again, has its button.</summary>
	void StartGame()
	{
		Start();
		save = TelratraSaveManager.Instance.CurrentSaveGame;
		save.GameData.TeamPlay.UnlockedTeamPlay = true;
		save.GameData.SetPlayerTeamIdentifier(Team.Teams[0].Identifier);
		GameRun.MenuAgain();
	}

	public override void Dispose()
	{
		TimeUtil.TimeOffset = TimeSpan.Zero;   // the design console's time adjustment, moved by the tests of an ended tournament
		base.Dispose();
		Assert.Empty(exceptions);   // no job leaves an exception in the game's log
	}

	/// <summary>Taps a button (or more) and runs until the scene it loads is up.</summary>
	static T Loads<T>(string loadedNotification, Action press) where T : Object
	{
		bool loaded = false;
		NotificationCenter.DefaultCenter.AddObserver(n => loaded = true, loadedNotification);
		press();
		Assert.True(EngineHost.RunUntil(() => loaded, 600));
		EngineHost.RunFrames(3);
		return Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// Main menu → team play: a new player (the main menu's reward notifier has logged him in) comes to the registration
	/// scene, which shows the tournaments tutorial.
	/// </summary>
	RegistrationScreenController Registration()
	{
		var registration = Loads<RegistrationScreenController>(TournamentRegistrationSceneController.LoadedNotification, () => Tap.On("button_teamplay"));
		// the tutorial's screens one after the other, Done on the last; past it the tutorial closes
		TournamentTutorialDialog tutorial = null;
		Assert.True(EngineHost.RunUntil(() => (tutorial = Object.FindObjectOfType<TournamentTutorialDialog>()) != null, 300));
		for (int i = 1; i < tutorial.Screens.Length; i++) Tap.On("NextButton", tutorial);
		Assert.True(tutorial.DoneButton.gameObject.activeSelf && tutorial.Screens.Last().activeSelf && !tutorial.Screens[0].activeSelf);
		Tap.On("DoneButton", tutorial);
		EngineHost.RunFrames(5);
		return registration;
	}

	/// <summary>The player taps the registration's name field and types the name on the keyboard it opens.</summary>
	static void TypeName(RegistrationScreenController registration, string name)
	{
		Tap.On("NameField", registration);
		EngineHost.TypeOnKeyboard(name);
		EngineHost.RunFrame();
	}

	TournamentHomeSceneController Register(string name = "Skater")
	{
		var registration = Registration();
		TypeName(registration, name);
		return Loads<TournamentHomeSceneController>(TournamentHomeSceneController.LoadedNotification, () => Tap.On("RegistrationButton", registration));
	}

	/// <summary>The home scene's entry of the running tournament.</summary>
	static TournamentHomeEntry RunningEntry()
	{
		return Object.FindObjectsOfType<TournamentHomeEntry>().Single(e => e.Tournament != null && e.Tournament.State == TournamentState.Active);
	}

	TournamentPrizesSceneController Prizes(TournamentHomeEntry entry)
	{
		return Loads<TournamentPrizesSceneController>(TournamentPrizesSceneController.LoadedNotification, () => Tap.On("NotJoined", entry));
	}

	/// <summary>Registers, enters the running tournament from the home scene (its fee paid) and comes to its standings.</summary>
	TelratraTournament Enter()
	{
		Register();
		var prizes = Prizes(RunningEntry());
		Loads<TournamentStandingsSceneController>(TournamentStandingsSceneController.LoadedNotification, () => Tap.On("EnterButton", prizes));
		return prizes.Tournament;
	}

	/// <summary>Plays a season game through its three periods, a goal in each; its end submits its points.</summary>
	int PlayGame(Dictionary<Tournament, int> submitted)
	{
		NotificationCenter.DefaultCenter.AddObserver(n => { foreach (var p in (Dictionary<Tournament, int>)n.UserInfo[TeamPlay.TournamentsToPointsKey]) submitted[p.Key] = p.Value; },
			TeamPlay.PointsSubmittedNotification);
		Belvaren.Instance.LoadTestData(GameRun.Config());
		save.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);   // a player who knows the power-ups: no hint between periods
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		while (!game.GameOver)   // each period after its screens (VS, power-ups) and its countdown: a goal, then the clock runs out
		{
			Assert.True(EngineHost.RunUntil(() => { ContinueScreens(); return game.PeriodStarted && !game.PeriodOver; }, 1000));
			GameRun.Shot(scene, true);
			GameRun.RunOutClock(game);
		}
		Assert.True(EngineHost.RunUntil(() => submitted.Count > 0, 300));
		return game.GetScoreAfterAllBonuses(SeasonGame.HumanPlayerIndex);
	}

	/// <summary>The player goes on from each game-scene screen shown but the game-over screen.</summary>
	static void ContinueScreens()
	{
		foreach (var screen in Object.FindObjectsOfType<GameSceneDialogScreen>()) if (screen != null && !(screen is SeasonGameOverScreen)) GameRun.GoOn(screen);
	}

	[Fact]
	public void ANewPlayerSeesTheTournamentsTutorialThenRegistersHisNameAndComesHome()
	{
		StartGame();
		var registration = Registration();
		TypeName(registration, "Skater");
		var home = Loads<TournamentHomeSceneController>(TournamentHomeSceneController.LoadedNotification, () => Tap.On("RegistrationButton", registration));

		Assert.Equal(LocalPlayerRegistrationState.ExistingPlayer, save.TeamPlay.Session.LocalPlayer.RegistrationState);
		Assert.Equal(save.TeamPlay.Session.LocalPlayer.PlayerID, save.GameData.TeamPlay.PlayerID);
		Assert.Equal("Skater", save.GameData.TeamPlay.TeamPlayName);
		var entry = RunningEntry();
		Assert.False(entry.Tournament.Registered);
		Assert.True(entry.TimeRemainingDisplayer.TimeRemainingUI.activeSelf);
		Assert.True(entry.NotJoined.gameObject.activeSelf);
	}

	[Theory]
	[InlineData("Skater With A Long Name", "This name is too long.")]
	[InlineData("", "You need to provide a name.")]
	public void ANameTooLongOrEmptyIsRefused(string name, string message)
	{
		StartGame();
		var registration = Registration();
		TypeName(registration, name);
		Tap.On("RegistrationButton", registration);
		EngineHost.RunFrames(30);

		Assert.Contains(Object.FindObjectsOfType<Dialog>(), d => d.Message.StartsWith(message));
		Assert.Equal(LocalPlayerRegistrationState.NewPlayer, save.TeamPlay.Session.LocalPlayer.RegistrationState);
		Assert.Equal(0ul, save.GameData.TeamPlay.PlayerID);
	}

	[Fact]
	public void EnteringTheRunningTournamentPaysItsFeeAndJoinsThePlayersTeam()
	{
		StartGame();
		save.Currency.Basic.AwardInGame(1000);
		int balance = save.Currency.Basic.Balance;

		var tournament = Enter();

		Assert.Equal(balance - (int)tournament.EntryFee.BasicCurrencyFee, save.Currency.Basic.Balance);
		Assert.True(tournament.Registered);
		Assert.Equal(TeamFactory.TelratraTeamIdentifierToClanID(Team.Teams[0].Identifier), tournament.PlayerClanID);
		Assert.True(save.GameData.TeamPlay.IsInTournament(tournament.TournamentID));
		var standings = Object.FindObjectOfType<TournamentStandingsSceneController>();
		Assert.Same(tournament, standings.Tournament);
		Assert.True(standings.PlayButton.gameObject.activeSelf);
		Assert.NotNull(Loads<LadderController>("LadderSceneLoaded", () => Tap.On("PlayButton", standings)));   // the season, as the team
	}

	[Fact]
	public void TooFewPucksForTheEntryFeeAreRefused()
	{
		StartGame();
		Register();
		var prizes = Prizes(RunningEntry());
		int fee = (int)prizes.Tournament.EntryFee.BasicCurrencyFee;
		save.Currency.Basic.AwardInGame(fee - 1 - save.Currency.Basic.Balance);   // a new player has none

		Tap.On("EnterButton", prizes);
		EngineHost.RunFrames(30);

		Assert.Equal(fee - 1, save.Currency.Basic.Balance);
		Assert.False(prizes.Tournament.Registered);
		Assert.NotNull(Object.FindObjectOfType<NotEnoughDialog>());
		Assert.NotNull(Object.FindObjectOfType<TournamentPrizesSceneController>());
	}

	[Fact]
	public void InvitingFriendsFromThePrizesConnectsWithFacebookFirst()
	{
		FB.TestLogIn("1001", "Test Skater", new[] { "public_profile", "user_friends" }, DateTime.Now.AddDays(1), new Dictionary<string, string> { { "2001", "Pat" } });
		StartGame();
		try
		{
			Register();
			var prizes = Prizes(RunningEntry());
			Tap.On("InviteButton", prizes.NotEnoughFriends.transform);   // too few friends for a friend prize
			FacebookConnectWithFriendsDialog connect = null;
			Assert.True(EngineHost.RunUntil(() => (connect = Object.FindObjectOfType<FacebookConnectWithFriendsDialog>()) != null, 100));
			Tap.On("ConnectButton", connect);
			Assert.True(EngineHost.RunUntil(() => IdentityProviderFacebook.Instance.Authenticated, 300));
		}
		finally
		{
			IdentityProviderFacebook.Instance.Logout(null);
			FB.LogOut();
		}
	}

	[Fact]
	public void AGamesPointsGoToTheTournamentAndTheStandingsShowThePlayersRankAndTheTeams()
	{
		StartGame();
		save.Currency.Basic.AwardInGame(1000);
		var tournament = Enter();
		var submitted = new Dictionary<Tournament, int>();

		int points = PlayGame(submitted);
		// the game-over screen's banner has a row for the tournament, with the game's points
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<TournamentPostGameRow>().Any(r => r.PointsStatus.text == "+" + points.ToString("N0")), 100));
		var banner = Object.FindObjectOfType<TeamPlayPostGameBanner>();
		Assert.False(banner.Countdown.activeSelf || banner.NoTournaments.activeSelf);   // beside the tournament's row: neither the countdown nor "no tournaments"
		// its standings button: on from the end screen (the points banner shows them) to the tournaments' home
		Loads<TournamentHomeSceneController>(TournamentHomeSceneController.LoadedNotification, () =>
		{
			Tap.On("StandingsButton", Object.FindObjectOfType<TeamPlayPostGameBanner>());
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TeamPlayPointsContributedBanner>()?.Points.Text == points.ToString("N0"), 30));
		});

		Assert.True(points > 0);
		Assert.Equal(points, submitted[tournament]);
		Assert.Equal(points, tournament.PlayerScore.Value);
		Assert.Equal((1, 1, 1), (tournament.ClanScore.Rank, tournament.PlayerScore.ClanRank, tournament.PlayerScore.OverallRank));

		var standings = Loads<TournamentStandingsSceneController>(TournamentStandingsSceneController.LoadedNotification, () => Tap.On("Joined", RunningEntry()));
		EngineHost.RunFrames(30);   // on the teams' tab
		var rows = Object.FindObjectsOfType<TournamentLeaderboardRow>().Where(r => r.Score != null).ToList();
		Assert.Equal(Team.Teams.Length, rows.Count);   // every team, the player's first with his points
		var team = rows.Single(r => r.Score.Name == Team.Teams[0].Name);
		Assert.Equal(("1", points), (team.Rank.text, (int)team.Score.Value));

		Tap.On(team.name, team);   // the team's MVPs
		EngineHost.RunFrames(30);
		var mvp = Object.FindObjectsOfType<TournamentLeaderboardRow>().Single(r => r.Score is PlayerScore);
		Assert.Equal(("Skater", "1", points), (mvp.Score.Name, mvp.Rank.text, (int)mvp.Score.Value));
		Tap.On(mvp.name, mvp);   // his profile, with the trophies he has won and the tournaments he has played
		EngineHost.RunFrames(30);
		var profile = (TournamentProfileController)standings.Aspects.Single(a => a.WhenToDisplay == TournamentContentScreen.Type.Profile).Displayer;
		Assert.Equal(("Skater", "1", "0"), (profile.Name.text, profile.SeasonsPlayed.text, profile.SeasonsWon.text));
		Assert.Equal(TeamPlayTrophy.WinningTeamTrophy.Name, profile.TeamPlayTrophies[2].TrophyName.text);

		Tap.On("LeagueMVPsTab", standings);   // the league's MVPs: the player, first
		EngineHost.RunFrames(30);
		Assert.Equal(TournamentContentScreen.Type.LeagueMVPs, standings.DisplayedScreen.ContentType);
		var leaders = Object.FindObjectsOfType<TournamentLeaderboardRow>().Where(r => r.Score is PlayerScore).ToList();   // his row, and his own row
		Assert.NotEmpty(leaders);
		Assert.All(leaders, r => Assert.Equal(("Skater", "1"), (r.Score.Name, r.Rank.text)));
	}

	[Fact]
	public void TabsSwitchedBeforeTheTeamsScoresComeListEachTeamOnce()
	{
		StartGame();
		save.Currency.Basic.AwardInGame(1000);
		Enter();
		Loads<TournamentHomeSceneController>(TournamentHomeSceneController.LoadedNotification, () => Tap.On("button_back"));
		TimeUtil.TimeOffset = TimeSpan.FromMinutes(6);   // as the design console's time screen moves the clock: the scores held are out of date
		bool loaded = false;
		NotificationCenter.DefaultCenter.AddObserver(n => loaded = true, TournamentStandingsSceneController.LoadedNotification);
		Tap.On("Joined", RunningEntry());
		Assert.True(EngineHost.RunUntil(() => loaded, 600));
		EngineHost.RunFrame();   // the standings open on the teams' tab, which asks for the teams' scores
		var standings = Object.FindObjectOfType<TournamentStandingsSceneController>();
		Tap.On("LeagueMVPsTab", standings);   // the league's MVPs, and back to the teams before their scores have come
		Assert.DoesNotContain(Object.FindObjectsOfType<TournamentLeaderboardRow>(), r => r.Score is ClanScore);
		Tap.On("TeamsTab", standings);
		EngineHost.RunFrames(30);
		Assert.Equal(Team.Teams.Length, Object.FindObjectsOfType<TournamentLeaderboardRow>().Count(r => r.Score is ClanScore));   // each team once
	}

	[Fact]
	public void WhenTheTournamentEndsItsSummaryShowsTheRanksAndItsPrizesAreAwarded()
	{
		StartGame();
		save.Currency.Basic.AwardInGame(1000);
		var tournament = Enter();
		bool submitted = false;
		NotificationCenter.DefaultCenter.AddObserver(n => submitted = true, TeamPlay.PointsSubmittedNotification);
		save.TeamPlay.SubmitPoints(1000);   // a game's points, as the design console's "Submit Points" sends them
		Assert.True(EngineHost.RunUntil(() => submitted, 300));
		int basic = save.Currency.Basic.Balance, premium = save.Currency.Premium.Balance;

		TimeUtil.TimeOffset = TimeSpan.FromDays(8);   // as the design console's time screen moves the clock: the week is over
		Loads<TournamentHomeSceneController>(TournamentHomeSceneController.LoadedNotification, () => Tap.On("button_back"));   // from the standings
		TournamentSummaryDialog summary = null;
		Assert.True(EngineHost.RunUntil(() => (summary = Object.FindObjectOfType<TournamentSummaryDialog>()) != null, 600));

		Assert.Equal(TournamentState.Completed, tournament.State);
		Assert.Equal(("1st PLACE", "1st", "1st"), (summary.TeamRank.text, summary.TeamMVPRank.text, summary.LeagueMVPRank.text));
		Tap.On("ViewSeasonButton", summary);
		EngineHost.RunFrames(100);
		// the default prize tables: team rank 1 wins 2000 pucks, team MVP rank 1 25 shields, league MVP rank 1 100 shields
		Assert.Equal((basic + 2000, premium + 125), (save.Currency.Basic.Balance, save.Currency.Premium.Balance));
		Assert.False(save.GameData.TeamPlay.IsInTournament(tournament.TournamentID));
		Assert.Equal(1, save.TeamPlay.Session.LocalPlayer.ClanWinTrophies);
	}

	/// <summary>A player who has won more kinds of trophy than his profile has places for sees it with each place filled.</summary>
	[Fact]
	public void AProfileWithMoreKindsOfTrophyThanPlacesFillsEachPlace()
	{
		StartGame();
		var thrown = new List<string>();
		Application.logMessageReceived += (condition, stack, type) => { if (type == LogType.Exception) thrown.Add(condition + stack); };
		var trophies = Enumerable.Range(1, 5).Select(i => (object)GameRun.D(("id", 9000 + i), ("name", "Trophy " + i), ("type", "trophy"), ("icon", "TrophyIconWon" + i))).ToList();
		Belvaren.Instance.LoadTestData(GameRun.Config(null, ("inventory", trophies)));
		for (int i = 1; i <= trophies.Count; i++) save.Inventory.AwardInGame(9000 + i);
		save.Currency.Basic.AwardInGame(1000);
		Enter();   // his registration sends his trophies with his profile
		var standings = Object.FindObjectOfType<TournamentStandingsSceneController>();
		EngineHost.RunFrames(30);   // on the teams' tab: his team's MVPs, then his profile
		var team = Object.FindObjectsOfType<TournamentLeaderboardRow>().Single(r => r.Score != null && r.Score.Name == Team.Teams[0].Name);
		Tap.On(team.name, team);
		EngineHost.RunFrames(30);
		var mvp = Object.FindObjectsOfType<TournamentLeaderboardRow>().Single(r => r.Score is PlayerScore);
		Tap.On(mvp.name, mvp);
		EngineHost.RunFrames(30);

		var profile = (TournamentProfileController)standings.Aspects.Single(a => a.WhenToDisplay == TournamentContentScreen.Type.Profile).Displayer;
		Assert.Equal("Skater", profile.Name.text);
		Assert.All(profile.SinglePlayerTrophies, t => Assert.True(t.gameObject.activeSelf));
		Assert.Empty(thrown);
	}

	/// <summary>
	/// The team-play scene's sign-up, for a player not signed in to Facebook: its intro, its rules, the notice that he must
	/// sign in, then Facebook's sign-in; a first try cancelled, the second signs him in and goes on to the team sign-up.
	/// </summary>
	[Fact]
	public void SigningInToTeamPlayAfterACancelledTryGoesOnToTheSignUp()
	{
		StartGame();
		Loads<TeamPlaySceneController>(TeamPlaySceneController.LoadedNotification, () => SceneLoadHelper.LoadWithBusyIndicator("TeamPlay", TeamPlaySceneController.LoadedNotification, save));
		Dialog Shown(Func<Dialog, bool> which)
		{
			Dialog dialog = null;
			Assert.True(EngineHost.RunUntil(() => (dialog = Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.gameObject.activeInHierarchy && which(d))) != null, 100));
			return dialog;
		}
		try
		{
			Tap.On("button_confirm", Shown(d => d.name.StartsWith("1TeamPlayIntro")));
			Tap.On("button_confirm", Shown(d => d.name.StartsWith("2TeamPlayRules")));
			Tap.On("button_confirm", Shown(d => d.Message == "You need to sign in to access Team Play."));
			Tap.On("button_confirm", Shown(d => d.name.StartsWith("SignInDialog")));   // Facebook's sign-in, cancelled
			EngineHost.RunFrames(30);
			FB.TestLogIn("1001", "Test Skater", null, DateTime.Now.AddDays(1));
			Tap.On("button_confirm", Shown(d => d.name.StartsWith("SignInDialog")));   // shown again: signed in this time

			Assert.NotNull(Shown(d => d.name.StartsWith("3TeamPlaySignup")));
			Assert.Equal(IdentityProvider.State.Authenticated, IdentityProviderFacebook.Instance.AuthenticationState);
		}
		finally
		{
			IdentityProviderFacebook.Instance.Logout(null);
			FB.LogOut();
		}
	}

	/// <summary>A team-play answer cut off midway, or not gzip at all, reaches the caller as a bad response.</summary>
	[Fact]
	public void ACutOffOrNonGzipAnswerReachesTheCallerAsABadResponse()
	{
		Start();   // Sauron, which heads each request, is up
		var body = new System.IO.MemoryStream();
		using (var gzip = new System.IO.Compression.GZipStream(body, System.IO.Compression.CompressionLevel.Optimal, true))
			gzip.Write(Enumerable.Range(0, 5000).Select(i => (byte)(i * 7919 % 251)).ToArray());
		byte[] cutOff = body.ToArray().Take((int)body.Length / 2).ToArray();
		foreach (byte[] answer in new[] { cutOff, System.Text.Encoding.UTF8.GetBytes("<html>Service Unavailable</html>") })
		{
			var session = new TeamPlaySession("nhlsmash", new Rebar.Sauron.Util.TestServer(new Rebar.Sauron.Util.TestResponse(answer, null, null)));
			Response<LocalPlayer> response = null;
			session.Login("player-key", 0, default, (r, player) => response = r);
			Assert.True(EngineHost.RunUntil(() => response != null, 100));
			Assert.Equal(ErrorType.BadResponse, response.Error?.Type);
		}
	}
}
