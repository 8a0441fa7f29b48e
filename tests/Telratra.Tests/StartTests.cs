using PlayerHost;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

/// <summary>J1 the start from LoadingScene to the main menu, and J2 the main menu's navigation, as player/ joins the game.</summary>
public class StartTests : EngineTest
{
	readonly List<string> logs = new List<string>();
	readonly ITestOutputHelper output;

	public StartTests(ITestOutputHelper output)
	{
		this.output = output;
		Application.logMessageReceived += Logged;
	}

	void Logged(string condition, string stackTrace, LogType type)
	{
		logs.Add(condition);
	}

	public override void Dispose()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		Application.logMessageReceived -= Logged;
		base.Dispose();
	}

	static string SaveFile => Path.Combine(DataFolder, "CognitoSync", "datasets", "Main", "records", "Main");

	/// <summary>The player closes the game, as Program does at the end: scripts get OnApplicationQuit.</summary>
	static void Quit()
	{
		Application.Quit();
		EngineHost.RunFrame();
	}

	[Fact]
	public void StartCreatesASaveGameAndTheNextStartLoadsIt()
	{
		var menu = Start();
		Assert.NotNull(menu);
		Assert.Contains("No existing save game data", logs);
		// The new player picks a team (as the locker room's editor keeps it), then closes the game.
		menu.SaveGame.GameData.SetPlayerTeamIdentifier(7);
		Quit();
		Assert.True(File.Exists(SaveFile));
		string saved = TelratraSaveManager.Instance.Backing.GetData();

		EngineHost.Reset();
		EndGameRun();
		logs.Clear();
		menu = Start();
		foreach (var e in exceptions) output.WriteLine(e);
		Assert.DoesNotContain("No existing save game data", logs);
		Assert.Equal(saved, TelratraSaveManager.Instance.Backing.GetData());
		Assert.Equal(7, TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerTeamIdentifier);
		Assert.Same(TelratraSaveManager.Instance.CurrentSaveGame, menu.SaveGame);
		Assert.Empty(exceptions);
	}

	/// <summary>A live configuration with a daily smash (the signed download is not available here): one prize each day.</summary>
	internal static void DailySmashConfig()
	{
		var day = GameRun.L(GameRun.D(("weight", 1.0), ("coins", 1)));
		var prize = GameRun.D(("currency", "basic"), ("quantity", 100));
		Belvaren.Instance.LoadTestData(GameRun.Config(null, ("dailySmash", GameRun.D(("prizeLists", GameRun.D(("coins", GameRun.L(prize)))),
			("days", GameRun.L(day, day, day, day, day, day, day))))));
	}

	/// <summary>What each button of the main menu calls, and what it reaches: a scene's loaded notification or a shown message's ID, and the component it brings up.</summary>
	static readonly Dictionary<string, (Action<MainMenuSceneController> press, string reaches, Type shows)> Navigation = new()
	{
		["ladder"] = (m => { m.SaveGame.GameData.SetPlayerTeamIdentifier(Team.DefaultTeam.Identifier); m.SaveGame.Prefs.PlayedTutorial = true; Tap.On("button_play"); },
			"LadderSceneLoaded", typeof(LadderController)),
		["locker room"] = (m => Tap.On("button_lockerroom"), "LockerRoomSceneLoaded", typeof(LockerRoomController)),
		["team play"] = (m => Tap.On("button_teamplaywarning"), "teamplayForeshadow_coach_0", typeof(DialogOld)),   // locked: its warning shows
		// a new player (the main menu has logged him in to team play) registers first
		// the menu shows team play once unlocked, versus and the daily smash after the tutorial: the player back with them
		["tournaments"] = (m => { m.SaveGame.GameData.TeamPlay.UnlockedTeamPlay = true; GameRun.MenuAgain(); Tap.On("button_teamplay"); }, TournamentRegistrationSceneController.LoadedNotification, typeof(TournamentRegistrationSceneController)),
		["versus"] = (m => { GameRun.Returning(m.SaveGame); GameRun.MenuAgain(); Tap.On("button_versus"); }, "Download RequiredA download is required to play versus mode.", typeof(Dialog)),
		["daily smash"] = (m => { DailySmashConfig(); m.SaveGame.GameData.SetPlayerTeamIdentifier(Team.DefaultTeam.Identifier); GameRun.Returning(m.SaveGame); GameRun.MenuAgain(); Tap.On("button_dailysmash"); },
			"GameSceneLoaded", typeof(GameSceneController)),
		["store"] = (m => Tap.On("BasicCurrency", m.Hud), Hud.StoreWillOpenNotification, typeof(StoreController)),
		["settings"] = (m => Tap.On("button_settings"), null, typeof(SettingsMenu)),
		["credits"] = (m => { Tap.On("button_settings"); EngineHost.RunFrames(2); Tap.On("Credits"); }, "Credits", typeof(CreditsDialog)),
		["inbox"] = (m => Tap.On("inbox_hitarea"), "inbox", typeof(Rebar.Sauron.InboxDisplayer)),
	};

	public static IEnumerable<object[]> Buttons => Navigation.Keys.Select(button => new object[] { button });

	[Theory, MemberData(nameof(Buttons))]
	public void MainMenuButtonReachesItsSceneOrDialog(string button)
	{
		var menu = Start();
		var reached = new List<string>();
		var (press, reaches, shows) = Navigation[button];
		if (reaches != null) NotificationCenter.DefaultCenter.AddObserver(n => reached.Add(reaches), reaches);
		NotificationCenter.DefaultCenter.AddObserver(n => reached.Add(((IQueueableMessage)n.UserInfo[MessageQueue.MessageKey]).ID), MessageQueue.WillDisplayMessageNotification);
		press(menu);
		EngineHost.RunUntil(() => reaches == null || reached.Contains(reaches), 500);
		EngineHost.RunFrames(10);
		foreach (var e in exceptions) output.WriteLine(e);
		if (reaches != null) Assert.Contains(reaches, reached);
		Assert.NotNull(Object.FindObjectOfType(shows));
		Assert.Empty(exceptions);
	}
}
