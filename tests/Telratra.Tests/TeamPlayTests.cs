using System.Reflection;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using Xunit;
using PlayerHost;
using Object = UnityEngine.Object;

/// <summary>
/// Team play (J23) and tournaments (J24), with the code's own TestTeamPlayServer answering in place of the
/// game's team-play server.
/// </summary>
public class TeamPlayTests : EngineTest
{
	readonly TestTeamPlayServer server = new TestTeamPlayServer();
	SaveGame save;

	/// <summary>Starts the game to the main menu and points its team-play session at the stand-in server.</summary>
	SaveGame StartGame()
	{
		GameScenes.Register();
		// As the main menu loads (before its reward notifier logs in to look for ended tournaments):
		NotificationCenter.DefaultCenter.AddObserver(n =>
		{
			save = TelratraSaveManager.Instance.CurrentSaveGame;
			// The request header is written by the analytics client, which the start makes only with a live configuration.
			Rebar.Analytics.Analytics.SetAnalytics(new LimitedConcreteAnalytics("testapp", "test", Rebar.Analytics.AppStore.Generic, 1, false));
			// TeamPlay makes its session without a test server (the network); the stand-in goes into the session's own hook.
			typeof(TeamPlaySession).GetField("testServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(save.TeamPlay.Session, server);
		}, MainMenuSceneController.LoadedNotification);
		Assert.True(GameScenes.StartToMainMenu());
		NotificationCenter.DefaultCenter.RemoveObserver(this, MainMenuSceneController.LoadedNotification);
		return save;
	}

	/// <summary>A tournament of the server's schedule that started yesterday and runs six more days.</summary>
	TestTeamPlayServer.Tournament RunningTournament(long id, string data = null)
	{
		var t = new TestTeamPlayServer.Tournament(id, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(6), tournamentData: data);
		server.Schedule.Tournaments.Add(t);
		return t;
	}

	/// <summary>Logs in an unknown player and registers him as the sign-up dialogs do.</summary>
	LocalPlayer Register()
	{
		bool loggedIn = false;
		Response<LocalPlayer> registered = null;
		save.TeamPlay.Login(e => { Assert.Null(e); loggedIn = true; });
		Assert.True(EngineHost.RunUntil(() => loggedIn, 200));
		Assert.Equal(LocalPlayerRegistrationState.NewPlayer, save.TeamPlay.Session.LocalPlayer.RegistrationState);
		save.TeamPlay.Session.LocalPlayer.Name = "Skater";   // as the select-team dialog names him
		save.TeamPlay.UpdateProfileIfNecessary((r, p) => registered = r);
		Assert.True(EngineHost.RunUntil(() => registered != null, 200));
		Assert.Null(registered.Error);
		save.GameData.TeamPlay.PlayerID = save.TeamPlay.Session.LocalPlayer.PlayerID;
		return save.TeamPlay.Session.LocalPlayer;
	}

	T LoadScene<T>(string scene, string loaded, Dictionary<string, object> userInfo = null) where T : Object
	{
		bool done = false;
		NotificationCenter.DefaultCenter.AddObserver(n => done = true, loaded);
		SceneLoadHelper.LoadWithBusyIndicator(scene, loaded, save, userInfo);
		Assert.True(EngineHost.RunUntil(() => done, 500));
		EngineHost.RunFrames(2);
		return Object.FindObjectOfType<T>();
	}

	T Run<T>(Func<T> result) where T : class
	{
		Assert.True(EngineHost.RunUntil(() => result() != null, 300));
		return result();
	}

	[Fact]
	public void TeamPlayRegistersANewPlayerWhomTheServerThenFindsByHisKey()
	{
		StartGame();
		var player = Register();

		Assert.Equal(LocalPlayerRegistrationState.ExistingPlayer, player.RegistrationState);
		Assert.True(save.TeamPlay.RegisteredForTeamPlay);
		var other = new TeamPlaySession("testapp", server);
		LocalPlayer found = null;
		other.Login(save.TeamPlay.PlayerKey, 0, other.TournamentNotificationKey, (r, p) => found = p);
		Assert.Equal(player.PlayerID, Run(() => found).PlayerID);
		Assert.Equal(LocalPlayerRegistrationState.ExistingPlayer, found.RegistrationState);
	}

	[Fact]
	public void TeamPlaySceneShowsTheIntroToANewPlayerAndOffersToJoinTheCurrentSeason()
	{
		StartGame();
		RunningTournament(7);
		var scene = LoadScene<TeamPlaySceneController>("TeamPlay", TeamPlaySceneController.LoadedNotification);

		Assert.True(scene.TeamPlayDialogs.TeamPlayDialogQueue.HasQueuedMessages);
		scene.NextSeason();
		Assert.Equal(7, Run(() => scene.Tournament).TournamentID);
		Assert.True(scene.JoinSeasonButton.gameObject.activeSelf);
		Assert.False(scene.PlayButton.gameObject.activeSelf);
	}

	[Fact]
	public void SeasonSummaryAwardsThePrizesOfThePlayersRanksAndMarksTheTournamentDone()
	{
		StartGame();
		var t = RunningTournament(7);
		t.PlayerRegistered = true;
		t.ClanRank = 1; t.PlayerScoreClanRank = 3; t.PlayerScoreRank = 50;
		Register();
		save.GameData.TeamPlay.JoinTournament(7);
		var tournament = (TelratraTournament)save.TeamPlay.Session.TournamentFactory.GetCached(7);
		int basic = save.Currency.Basic.Balance, premium = save.Currency.Premium.Balance;
		TournamentSummaryDialog dialog = null;
		PrefabLoader.Load("TeamPlaySummary", go => dialog = Object.Instantiate(go).GetComponent<TournamentSummaryDialog>(), false);

		dialog.ConfigureDialog(Object.FindObjectOfType<MainMenuSceneController>(), tournament, 0, 1);
		dialog.AwardPrizesAndMarkTournamentAsDisplayed();

		// The default prize tables: team rank 1 wins 2000 pucks, team MVP rank 3 wins 15 shields, league MVP rank 50 wins 10.
		Assert.Equal(basic + 2000, save.Currency.Basic.Balance);
		Assert.Equal(premium + 25, save.Currency.Premium.Balance);
		Assert.Equal(1, save.TeamPlay.Session.LocalPlayer.ClanWinTrophies);
		Assert.False(save.GameData.TeamPlay.IsInTournament(7));
	}

	[Fact]
	public void EnteringATournamentPaysItsFeeAndJoinsThroughTheServerThenShowsItsStandings()
	{
		StartGame();
		RunningTournament(7, "{\"basicFee\":300}");
		Register();
		save.GameData.SetPlayerTeamIdentifier(Team.Teams[0].Identifier);
		save.Currency.Basic.AwardInGame(1000);
		int balance = save.Currency.Basic.Balance;
		var tournament = (TelratraTournament)save.TeamPlay.Session.TournamentFactory.GetCached(7);
		var prizes = LoadScene<TournamentPrizesSceneController>("TournamentPrizesScene", TournamentPrizesSceneController.LoadedNotification,
			TournamentPrizesSceneController.Settings(tournament));
		Assert.Equal("300", prizes.TournamentCostText.text);

		bool standings = false;
		NotificationCenter.DefaultCenter.AddObserver(n => standings = true, TournamentStandingsSceneController.LoadedNotification);
		prizes.EnterTournament();
		Assert.True(EngineHost.RunUntil(() => standings, 500));
		EngineHost.RunFrames(2);

		Assert.Equal(balance - 300, save.Currency.Basic.Balance);
		Assert.True(tournament.Registered);
		Assert.True(save.GameData.TeamPlay.IsInTournament(7));
		var scene = Object.FindObjectOfType<TournamentStandingsSceneController>();
		Assert.Same(tournament, scene.Tournament);
		Assert.True(scene.PlayButton.gameObject.activeSelf);
	}

	[Theory]
	[InlineData("{\"premiumFee\":20,\"allowEntryWithVideo\":true}", false, 0, true, 20, true)]
	[InlineData(null, true, 50, false, 0, false)]   // no way of entry configured: 50 pucks
	public void EntryFeeTakesTheTournamentsOptions(string data, bool basic, int basicFee, bool premium, int premiumFee, bool video)
	{
		RunningTournament(7, data);
		StartGame();
		bool done = false;
		save.TeamPlay.Login(e => done = true);
		Assert.True(EngineHost.RunUntil(() => done, 200));
		var fee = ((TelratraTournament)save.TeamPlay.Session.TournamentFactory.GetCached(7)).EntryFee;

		Assert.Equal((basic, basicFee, premium, premiumFee, video, false),
			(fee.CanEnterUsingBasicCurrency, (int)fee.BasicCurrencyFee, fee.CanEnterUsingPremiumCurrency, (int)fee.PremiumCurrencyFee, fee.CanEnterByWatchingVideo, fee.CanEnterByInvitingFriend));
	}
}
