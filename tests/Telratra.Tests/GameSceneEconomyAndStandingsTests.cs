using System.Reflection;
using PlayerHost;
using Prime31;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The game scene's end screens and shots, and the design console's cameras and slots, each driven as the program joins the job.</summary>
public class GameSceneAndDesignConsoleTests : EngineTest
{
	public override void Dispose()
	{
		GameplayConfigurationConstants.ResetToDefaults();   // the console's edits are the process's
		base.Dispose();
	}

	/// <summary>The design console, opened by the scene's opener (shown when the console was on as the scene loaded).</summary>
	internal static DesignConsoleDisplayer OpenConsole()
	{
		var opener = GameObject.Find("button_console").GetComponent<Rebar.Ui.Button>();
		opener.Click();
		return opener.GetComponent<DesignConsoleDisplayer>();
	}

	[Fact]
	public void SeasonGameEndScreensNextAllowsBannersAgain()
	{
		var save = GameRun.Start(GameRun.Config());
		save.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);   // a player who knows the power-ups
		var game = new SeasonGame(save);
		GameRun.OpenScene(save, game);
		// the player taps through the screens before each period; the intro's and the countdown's clips start it
		while (!game.GameOver)
		{
			EngineHost.RunUntil(() => { if (Object.FindObjectOfType<GameSceneDialogScreen>() is { } s) GameRun.GoOn(s); return game.PeriodStarted && !game.PeriodOver; }, 1000);
			GameRun.RunOutClock(game);
		}
		Assert.False(BannerOverlays.AllowBanners);   // held over the end screen
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<SeasonGameOverScreen>() != null, 500));
		for (int i = 0; i < 3 && Object.FindObjectOfType<SeasonGameOverScreen>() != null; i++, EngineHost.RunFrames(2))
			Tap.On("button_next", Object.FindObjectOfType<SeasonGameOverScreen>());   // the first tap ends its animations
		Assert.Null(Object.FindObjectOfType<SeasonGameOverScreen>());
		Assert.True(BannerOverlays.AllowBanners);
	}

	/// <summary>
	/// The integration test's swipe, on a season game's scene: its Start needs target types and movements that only the signed
	/// live configuration holds (Belvaren.Initialize replaces the test data), so the test sets up what Start would and sends
	/// the swipe's touches as Update does.
	/// </summary>
	[Fact]
	public void TargetBreakIntegrationTestsSwipeEndsInAShot()
	{
		var save = GameRun.Start(GameRun.Config());
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		game.StartPeriod();
		scene.ShootControls.InteractionEnabled = true;
		int shots = 0;
		NotificationCenter.DefaultCenter.AddObserver(n => shots++, GameEvents.PuckShotNotification, game.Events);
		Assert.NotNull(Object.FindObjectOfType<Rebar.Ui.TouchDispatcher>());   // on the scene's UI camera

		var holder = new GameObject("Tests");
		holder.SetActive(false);
		var test = holder.AddComponent<TargetBreakIntegrationTest>();
		void Set(string field, object value) => typeof(TargetBreakIntegrationTest).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(test, value);
		var flags = Activator.CreateInstance(typeof(TargetBreakIntegrationTest).GetNestedType("Flags", BindingFlags.NonPublic));
		flags.GetType().GetField("BeginGeneratingTouch").SetValue(flags, true);
		flags.GetType().GetField("AttemptingHit").SetValue(flags, true);
		Set("TestFlags", flags);
		Set("gameSceneController", scene);
		Set("startSwipe", new Vector2(0, -6));
		Set("endSwipeHit", new Vector2(0, -2));
		for (int touch = 0; touch < 11; touch++)
			typeof(TargetBreakIntegrationTest).GetMethod("GenerateNextTouchEvent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(test, null);
		Assert.Equal(1, shots);
	}

	[Fact]
	public void DesignConsoleCameraScreenJumpsTheGameCamera()
	{
		var save = GameRun.Start(GameRun.Config());
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		var scene = GameRun.OpenScene(save, new SeasonGame(save));
		OpenConsole();
		DesignConsoleTests.Press("Cameras");
		DesignConsoleTests.Press("Game Over Camera");
		DesignConsoleTests.Press("Jump to this camera");
		Assert.Equal((int)CameraController.SceneType.Gameplay_GameOver, scene.GameCamera.CameraIndex);
	}

	[Fact]
	public void DesignConsoleEditsAreSavedToTheActiveSlot()
	{
		GameScenes.Register();
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		Assert.True(GameScenes.StartToMainMenu());
		OpenConsole();
		DesignConsoleTests.Press("Save: Not Saving Changes");
		DesignConsoleTests.Press("Slot 1...");
		DesignConsoleTests.Press("Use slot");   // saves the configuration to slot 1 and writes there from now on
		DesignConsoleTests.Press("Back");
		DesignConsoleTests.Press("Back");
		DesignConsoleTests.Press("Game Play");
		DesignConsoleTests.Press("Make Time Per Game Really Long");
		DesignConsoleTests.Press("Close");

		GameplayConfigurationConstants.ResetToDefaults();
		Assert.True(GameplayConfigurationConstants.LoadFile(1));   // as the next launch loads the slot
		Assert.Equal(60f * 60f * 24f * 30f, GameplayConfigurationConstants.Instance.TimeAllowed);
	}
}

/// <summary>The economy, quests, ads and locker room, from the started game with its catalogue.</summary>
public class QuestPurchaseAndVideoTests : StartedGameTest
{
	/// <summary>The signed-in Play Games player accepts a quest done by the next game played, which the game then counts.</summary>
	void CompleteQuest(string reward)
	{
		SocialTests.SignInToPlayGames();
		Shown.Clear();
		PlayGameServices.TestAcceptQuest("Play a game", "", "EVENT_GAME_PLAYED", 1, reward);
		Save.Quests.IncrementEvent("EVENT_GAME_PLAYED");
	}

	[Fact]
	public void AQuestRewardOfTwoChangesPaysBoth()
	{
		CompleteQuest("{\"awd\":[{\"typ\":\"shld\",\"+\":10},{\"typ\":\"puck\",\"+\":200}]}");
		Assert.Equal(10, Save.Currency.Premium.Balance);
		Assert.Equal(200, Save.Currency.Basic.Balance);
	}

	[Fact]
	public void ACompletedQuestShowsItsBannerOnceBannersAreAllowed()
	{
		BannerOverlays.AllowBanners = false;   // as over a game's end screen
		CompleteQuest("{\"awd\":{\"typ\":\"shld\",\"+\":10}}");
		EngineHost.RunFrames(3);
		Assert.Empty(Shown);
		BannerOverlays.AllowBanners = true;
		EngineHost.RunFrames(3);
		Assert.Equal(new[] { "Quest CompletePlay a game" }, Shown);
	}

	[Fact]
	public void AnInAppPurchaseThatEndsAtOnceStillReachesItsFailureHandler()
	{
		bool paid = false, failed = false;
		Belvaren.Instance.Store.Get(GoldPack).Purchase(Save, "store").HandlePurchaseResult(Save, () => paid = true, () => failed = true);
		Assert.False(paid);
		Assert.True(failed);
	}

	[Fact]
	public void ASecondRewardedVideoIsRequestedToo()
	{
		// what the store's IncentivizedVideoLoader asks (its "Loading Video" wait dialog lacks its buttons)
		for (int video = 0; video < 2; video++)
		{
			Rebar.Sauron.IncentivizedAdResult? result = null;
			Rebar.Sauron.AdManager.Instance.LoadAndShowIncentivizedInterstitial("shopVideo", r => result = r);
			Assert.True(EngineHost.RunUntil(() => result != null, 3000));
			Assert.Equal(Rebar.Sauron.IncentivizedAdResult.ContentUnavailable, result);
		}
	}

	[Fact]
	public void LeavingTheLockerRoomCommitsTheOpenNameEdit()
	{
		Tap.On("button_lockerroom");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 300));
		EngineHost.RunFrames(3);
		var room = Object.FindObjectOfType<LockerRoomController>();
		Tap.On("NameButton", room);   // the keyboard opens
		var keyboard = (TouchScreenKeyboard)typeof(Rebar.Ui.EditText).GetField("textEntryKeyboard", BindingFlags.Instance | BindingFlags.NonPublic)
			.GetValue(room.CharacterEditor.NameField);
		keyboard.text = "Wayne";   // the player types, and leaves without pressing Done
		Tap.On("button_back");
		Assert.Equal("Wayne", Save.PreferencesData.PlayerName);
	}
}

/// <summary>The tournament standings' way back.</summary>
public class TournamentStandingsNavigationTests : EngineTest
{
	[Fact]
	public void StandingsBackReachesTheHomeSceneWithItsSaveGame()
	{
		GameScenes.Register();
		Assert.True(GameScenes.StartToMainMenu());
		var menu = Object.FindObjectOfType<MainMenuSceneController>();
		// the home scene, as a registered player comes to it
		SceneLoadHelper.LoadWithBusyIndicator("TournamentHomeScene", TournamentHomeSceneController.LoadedNotification, menu.SaveGame);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TournamentHomeSceneController>() != null, 500));
		EngineHost.RunFrames(2);   // it scrolls to the running tournament
		// the home profile's "view profile" (TournamentHomeProfileController.ViewProfile)
		SceneLoadHelper.LoadWithBusyIndicator("TournamentStandingsScene", TournamentStandingsSceneController.LoadedNotification, menu.SaveGame,
			TournamentStandingsSceneController.Settings(null, menu.SaveGame.TeamPlay.Session.LocalPlayer));
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TournamentStandingsSceneController>() != null, 500));
		EngineHost.RunFrames(2);

		int waiting = SceneLoadHelper.retainedObjects.Count;
		Tap.On("button_back");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TournamentHomeSceneController>() != null, 500));
		Assert.Equal(waiting, SceneLoadHelper.retainedObjects.Count);   // the home scene's load was answered, with the save game; none waits on
		Assert.Same(menu.SaveGame, Object.FindObjectOfType<TournamentHomeSceneController>().SaveGame);
	}
}
