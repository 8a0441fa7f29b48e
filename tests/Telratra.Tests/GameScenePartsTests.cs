using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The game scene's parts that the builders hold, each job run from the start through the handlers its buttons call.</summary>
public class GameScenePartsTests : EngineTest
{
	readonly List<string> exceptions = new List<string>();

	public GameScenePartsTests() => Application.logMessageReceived += Logged;

	void Logged(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception) exceptions.Add(condition + " " + stackTrace.Split('\n').Skip(1).FirstOrDefault());
	}

	public override void Dispose()
	{
		Application.logMessageReceived -= Logged;
		base.Dispose();
	}

	/// <summary>The player taps each plain dialog that comes up away ("OK", "Later").</summary>
	static void CloseDialogs()
	{
		for (int i = 0; i < 10; i++)
		{
			EngineHost.RunFrames(10);
			foreach (var d in Object.FindObjectsOfType<DialogOld>().Where(d => !d.Dismissed)) Tap.On(d.Buttons.Last(b => b != null && b.gameObject.activeInHierarchy).name, d);   // "OK", "Later"
		}
	}

	/// <summary>The player taps each game-scene screen shown (VS, power-ups, game over) on until none is left.</summary>
	static void ContinueScreens()
	{
		for (int i = 0; i < 20; i++)
		{
			EngineHost.RunFrames(10);
			foreach (var s in Object.FindObjectsOfType<GameSceneDialogScreen>()) s.Continue();
		}
	}

	/// <summary>Starts the game to the main menu as a player back for another game (the first visit's hints seen).</summary>
	static SaveGame ReturningPlayer(Dictionary<string, object> config = null)
	{
		var save = GameRun.Start(config ?? GameRun.Config());
		MessageQueue.SystemMessages.Clear();   // "No Game Data": the signed configuration is not here
		foreach (var seen in new[] { "ShopTutorialDialog", "FacebookSignInDialog", "UsePowerupsTutorialDialog" }) save.Prefs.SetHasSeenTutorial(seen, true);
		save.Prefs.PlayedTutorial = true;
		return save;
	}

	static void Pause(bool paused) => NotificationCenter.DefaultCenter.PostNotification(PauseScreenController.PauseGameNotification, null,
		new Dictionary<string, object> { { PauseScreenController.PauseGameStateKey, paused } });

	[Fact]
	public void SeasonGameFromTheLadderStartsEachPeriodAfterItsScreensAndEnds()
	{
		// a stick unlocked from the first game on: the game's first period comes with its tutorial
		ReturningPlayer(GameRun.Config(GameRun.D(("StoreItem", GameRun.D(("1005", GameRun.D(("Unlocked", GameRun.Value(1)))))))));
		var shown = new List<string>();
		NotificationCenter.DefaultCenter.AddObserver(n => shown.Add(((IQueueableMessage)n.UserInfo[MessageQueue.MessageKey]).ID), MessageQueue.WillDisplayMessageNotification);
		Object.FindObjectOfType<MainMenuSceneController>().GotoCareer();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		CloseDialogs();
		Object.FindObjectOfType<LadderController>().StartGame();
		CloseDialogs();   // "Content Available": later
		var scene = Object.FindObjectOfType<GameSceneController>();
		Assert.IsType<SeasonGame>(scene.Game);
		ContinueScreens();   // VS, power-ups, the stick's tutorial
		Assert.Equal(new[] { "VsScreen", "SeasonGamePeriodPowerUpScreen", "SeasonGameTutorialDialog" }, shown.Where(id => id.StartsWith("V") || id.StartsWith("Season")));
		Pause(true);   // during the countdown: it holds
		EngineHost.RunFrames(300);
		Assert.False(scene.Game.PeriodStarted);
		Pause(false);
		Assert.True(EngineHost.RunUntil(() => scene.Game.PeriodStarted, 500));   // the camera's intro, then the countdown
		Assert.Equal(GamePhase.Aiming, scene.Game.GamePhase);

		EngineHost.FrameStep = 0.1f;   // game time passes faster
		while (true)   // each period: a goal, the clock runs out; between periods the power-ups, then the countdown
		{
			GameRun.Shot(scene, true);
			GameRun.RunOutClock(scene.Game);
			if (scene.Game.GameOver) break;
			ContinueScreens();
			Assert.True(EngineHost.RunUntil(() => scene.Game.PeriodStarted, 500));
		}
		Assert.True(EngineHost.RunUntil(() => shown.Contains("SeasonGameEndScreen"), 300));
		Assert.Empty(exceptions);
	}

	/// <summary>Opens the game scene with the game, as the ladder does, and waits until its period has started (camera intro, countdown).</summary>
	static GameSceneController Play(SaveGame save, Game game)
	{
		var scene = GameRun.OpenScene(save, game);
		ContinueScreens();
		Assert.True(EngineHost.RunUntil(() => game.PeriodStarted, 500));
		EngineHost.FrameStep = Time.fixedDeltaTime;   // one physics step a frame
		return scene;
	}

	/// <summary>The puck, shot, is where the given collider is, moving at the velocity.</summary>
	static void PuckAt(GameSceneController scene, Component at, Vector3 velocity)
	{
		scene.Shoot(ShotType.Slap);
		var body = scene.Puck.GetComponent<Rigidbody>();
		body.position = at.GetComponent<Collider>().bounds.center;
		body.velocity = velocity;
		EngineHost.RunFrame();
	}

	[Fact]
	public void SharpShotTargetHitByThePuckScoresItsValueOnTheHud()
	{
		var save = ReturningPlayer(GameRun.Config(null, ("bonusGames", GameRun.D(("sharpShot", GameRun.D(("prizes", GameRun.L(GameRun.D(("currency", "basic"), ("quantity", 300))))))))));
		var game = (SharpShotGame)BonusGame.NewInstance(BonusGame.Kind.SharpShot, save);
		var scene = Play(save, game);
		var target = Object.FindObjectOfType<TargetDisplayer>();
		Assert.True(target.BaseScore > 0);

		PuckAt(scene, target, new Vector3(-30f, 0f, 0f));
		Assert.Equal(target.BaseScore, game.CurrentScore);
		Assert.True(target == null);   // shattered
		EngineHost.RunFrame();
		var digits = Object.FindObjectOfType<SharpShotUpdateHud>().ScoreCounter.GetComponent<CharacterArrayTextField>();
		Assert.Equal(game.CurrentScore.ToString(), digits.Text);
		Assert.Empty(exceptions);
	}

	/// <summary>The shot ends as the puck analyzer ends it, the puck back in place.</summary>
	static void ShotOver(GameSceneController scene)
	{
		scene.Puck.GetComponent<Rigidbody>().position = Vector3.zero;
		scene.Game.GoalNotScored(new Dictionary<string, object>());
		Assert.True(EngineHost.RunUntil(() => !scene.WaitingForShotToFinish, 100));
	}

	[Fact]
	public void DailySmashIceBlockBrokenByThePuckEndsTheSmashWithItsPrizeShown()
	{
		var day = GameRun.L(GameRun.D(("weight", 1.0), ("coins", 1)));
		var save = ReturningPlayer(GameRun.Config(null, ("dailySmash", GameRun.D(("prizeLists", GameRun.D(("coins", GameRun.L(GameRun.D(("currency", "basic"), ("quantity", 500)))))),
			("days", GameRun.L(day, day, day, day, day, day, day))))));
		long basicBefore = save.Currency.Basic.Balance;
		Object.FindObjectOfType<MainMenuSceneController>().DailySmash();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DailySmashStartDialog>() != null, 500));
		var scene = Object.FindObjectOfType<GameSceneController>();
		EngineHost.RunFrames(10);
		Tap.On("button_smash", Object.FindObjectOfType<DailySmashStartDialog>());
		Assert.True(EngineHost.RunUntil(() => scene.Game.PeriodStarted, 500));
		EngineHost.FrameStep = Time.fixedDeltaTime;
		var block = Object.FindObjectsOfType<DailySmashIceBlockDisplayer>().Single(b => b.IceBlock.Prize != null);

		for (int shot = 0; shot < 3; shot++)   // a slap shot takes two of its six points
		{
			PuckAt(scene, block, new Vector3(-30f, 0f, 0f));
			ShotOver(scene);
		}
		Assert.Equal(0, block.IceBlock.HitPoints);
		Assert.False(block.gameObject.activeSelf);   // broken
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DailySmashPrizeDialogPrizeDisplayer>() != null, 300));
		EngineHost.RunFrames(20);
		var shown = Object.FindObjectsOfType<DailySmashPrizeDialogPrizeDisplayer>().Single();
		Assert.Equal("1", shown.Aspects.Single(a => a.WhenToDisplay == Prize.Type.CurrencyBasic).QuantityText.Text);
		Assert.Equal(basicBefore + 500, save.Currency.Basic.Balance);
		// smash again: no video comes (the ad stand-in has no fill), so the player is offered to pay in silver pucks instead
		Tap.On("button_resmash", Object.FindObjectOfType<DailySmashPrizeDialog>());
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DialogOld>()?.Message.StartsWith("A video couldn't be loaded") == true, 300));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void SiegeIsWonByThePuckReachingTheTreasureBehindTheIce()
	{
		var save = ReturningPlayer(GameRun.Config(null, ("bonusGames", GameRun.D(("siege", GameRun.D(("prizes", GameRun.L(GameRun.D(("currency", "basic"), ("quantity", 300)))), ("times", GameRun.L(60))))))));
		var game = (SiegeGame)BonusGame.NewInstance(BonusGame.Kind.Siege, save);
		var scene = Play(save, game);
		var blocks = Object.FindObjectsOfType<IceBlockDisplayer>();
		Assert.NotEmpty(blocks);

		PuckAt(scene, Object.FindObjectOfType<SiegeTreasureChestDisplayer>(), new Vector3(-30f, 0f, 0f));
		Assert.Equal(300, (int)game.Prize.Quantity);
		ShotOver(scene);
		Assert.True(EngineHost.RunUntil(() => game.PeriodOver, 5));   // taken: the siege ends with the shot
		Assert.Contains(blocks, b => b.IceBlock.HitPoints == 0);   // the blast broke the blocks near the chest
		Assert.Empty(exceptions);
	}

	[Fact]
	public void BonusGameDialogOnTheLadderSpinsToTheSeriesGameThenItsPlayButtonStartsIt()
	{
		var save = ReturningPlayer();
		save.GameData.Season.SeriesNumber = 7;   // the ladder's first bonus game
		Object.FindObjectOfType<MainMenuSceneController>().GotoCareer();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		CloseDialogs();
		Object.FindObjectOfType<LadderController>().StartGame();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<Dialog>() != null, 300));
		if (Object.FindObjectOfType<DialogOld>() is DialogOld later) Tap.On("Button1", later);   // "Content Available" (once a run): later
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameDialog>() != null, 300));
		var dialog = Object.FindObjectOfType<BonusGameDialog>();
		Assert.False(dialog.Buttons.Single().interactable);   // spinning
		Assert.True(EngineHost.RunUntil(() => dialog.Buttons.Single().interactable, 300));
		Assert.Equal(dialog.Spinner.Info[dialog.Spinner.SelectedGame].Name, dialog.Spinner.GameNameTextBox.Text);
		Assert.Same(dialog.Spinner.Info[dialog.Spinner.SelectedGame].Icon, dialog.Spinner.Displayers[2].sprite);

		dialog.Yes();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<GameSceneController>() != null, 300));
		Assert.Equal(((BonusGame.Kind)dialog.Spinner.SelectedGame).ToString(), Object.FindObjectOfType<GameSceneController>().Game.GetType().Name.Replace("Game", ""));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void VersusGameOverScreenShowsTheLastShootersStreak()
	{
		var save = ReturningPlayer();
		var game = new VersusGame(save);
		var scene = GameRun.OpenScene(save, game);
		while (!game.GameOver)
		{
			ContinueScreens();   // the next player's power-ups
			Assert.True(EngineHost.RunUntil(() => game.PeriodStarted, 500));
			GameRun.Shot(scene, true);
			GameRun.Shot(scene, true);
			GameRun.RunOutClock(game);
		}
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PeriodOverScreen>() != null, 300));
		var screen = Object.FindObjectOfType<PeriodOverScreen>();
		EngineHost.RunFrames(100);
		Assert.Equal("x" + game.GetCurrentStreakMultiplier(1), screen.StreakShotsLabel.Text);   // two goals in a row
		Assert.Empty(exceptions);
	}

	/// <summary>The player swipes a shot (the shooting controls hand it to the player), the puck analyzer judges it, the shot ends.</summary>
	static void Shoot(GameSceneController scene, ShotType type, bool goal, TargetInstance hit = null)
	{
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 300));
		var shot = GameplayConfigurationConstants.Instance.ShotPropertiesArray[GameplayConfigurationConstants.ShotPowerMinIndex][(int)type];
		scene.PlayerController.Shoot(type, new Vector3(-30f, 1f, 0f), shot);
		if (hit != null) ((TargetSmashGame)scene.Game).HitTarget(hit, Vector3.zero);
		var verdict = GameRun.Verdict((GameEvents.LocationInGoalKey, new Vector2(0.5f, 0.5f)));
		if (goal) scene.Game.Scored(verdict); else scene.Game.GoalNotScored(verdict);
		Assert.True(EngineHost.RunUntil(() => !scene.WaitingForShotToFinish, 300));
	}

	[Fact]
	public void TutorialRunsThroughItsModulesToThePayoutAndTheLadder()
	{
		var save = GameRun.Start(GameRun.Config());
		MessageQueue.SystemMessages.Clear();
		Object.FindObjectOfType<MainMenuSceneController>().GotoCareer();   // a new player: the locker room first
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 500));
		EngineHost.RunFrames(10);
		Object.FindObjectOfType<LockerRoomController>().GotoLadderScene();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<GameSceneController>() != null, 500));
		var scene = Object.FindObjectOfType<GameSceneController>();
		var game = Assert.IsType<TutorialGame>(scene.Game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DialogOld>() != null, 500));   // the coach's intro
		Tap.On("button_confirm", Object.FindObjectOfType<DialogOld>());
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TutorialModule>() is AnyShotTutorialModule, 100));

		Shoot(scene, ShotType.Wrist, false);   // any shot
		Assert.IsType<WristShotTutorialModule>(Object.FindObjectOfType<TutorialModule>());
		Shoot(scene, ShotType.Wrist, false);
		Shoot(scene, ShotType.Slap, false);
		for (int i = 0; i < 3; i++) Shoot(scene, ShotType.Wrist, false, game.AllPlays.SelectMany(p => p.Targets).Last());
		Assert.IsType<StreakTutorialModule>(Object.FindObjectOfType<TutorialModule>());
		for (int i = 0; i < 3; i++) Shoot(scene, ShotType.Wrist, true);
		Assert.IsType<PracticeTutorialModule>(Object.FindObjectOfType<TutorialModule>());
		Assert.True(save.Prefs.PlayedTutorial);

		bool ladder = false;
		NotificationCenter.DefaultCenter.AddObserver(n => ladder = true, "LadderSceneLoaded");
		GameRun.RunOutClock(game);   // practice complete: the payout
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TutorialPayoutDialog>() != null, 300));
		Tap.On("button_confirm", Object.FindObjectOfType<TutorialPayoutDialog>());
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		Assert.Empty(exceptions);
	}
}
