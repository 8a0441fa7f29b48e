using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The game scene's parts that the builders hold, each job run from the start through the handlers its buttons call.</summary>
public class GameScenePartsTests : EngineTest
{
	/// <summary>The player taps each plain dialog that comes up away ("OK", "Later").</summary>
	internal static void CloseDialogs()
	{
		for (int i = 0; i < 10; i++)
		{
			EngineHost.RunFrames(10);
			foreach (var d in Object.FindObjectsOfType<DialogOld>().Where(d => !d.Dismissed)) Tap.On(d.Buttons.Last(b => b != null && b.gameObject.activeInHierarchy).name, d);   // "OK", "Later"
		}
	}

	/// <summary>The player taps each game-scene screen shown (power-ups) on until the period starts (the camera intro, the countdown).</summary>
	internal static void ContinueToPeriod(Game game)
	{
		Assert.True(EngineHost.RunUntil(() => { foreach (var s in Object.FindObjectsOfType<GameSceneDialogScreen>()) if (s != null) GameRun.GoOn(s); return game.PeriodStarted && !game.PeriodOver; }, 500));
	}

	/// <summary>The player taps each game-scene screen shown (VS, power-ups, game over) on until none is left.</summary>
	static void ContinueScreens()
	{
		for (int i = 0; i < 20; i++)
		{
			EngineHost.RunFrames(10);
			foreach (var s in Object.FindObjectsOfType<GameSceneDialogScreen>()) if (s != null) GameRun.GoOn(s);
		}
	}

	/// <summary>Starts the game to the main menu as a player back for another game (the first visit's hints seen).</summary>
	internal static SaveGame ReturningPlayer(Dictionary<string, object> config = null)
	{
		var save = GameRun.Start(config ?? GameRun.Config());
		MessageQueue.SystemMessages.Clear();   // "No Game Data": the signed configuration is not here
		GameRun.Returning(save);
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
		Tap.On("button_play");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		CloseDialogs();
		Tap.On("button_smash");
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
			ContinueToPeriod(scene.Game);
		}
		Assert.True(EngineHost.RunUntil(() => shown.Contains("SeasonGameEndScreen"), 300));
		ContinueScreens();   // the end screen's next: back on the ladder
		Assert.NotNull(Object.FindObjectOfType<LadderController>());
		Assert.Empty(exceptions);
	}

	/// <summary>Opens the game scene with the game, as the ladder does, and waits until its period has started (camera intro, countdown).</summary>
	static GameSceneController Play(SaveGame save, Game game)
	{
		var scene = GameRun.OpenScene(save, game);
		ContinueToPeriod(game);
		EngineHost.FrameStep = Time.fixedDeltaTime;   // one physics step a frame
		return scene;
	}

	[Fact]
	public void TheVsScreenTappedAsSoonAsItShowsGoesOnToThePeriod()
	{
		var save = ReturningPlayer();
		var game = new SeasonGame(save);
		SceneLoadHelper.LoadWithOutBusyIndicator("GameScene", GameSceneController.GameSceneLoadedNotification, save, new Dictionary<string, object> { { "GameInstance", game } });
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<VsScreen>() != null, 100));
		Tap.On("button_smash", Object.FindObjectOfType<VsScreen>());   // in the first frame it shows
		ContinueToPeriod(game);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheStoreOpenedFromTheHudBetweenPeriodsSilencesTheGameUntilItIsClosed()
	{
		var save = ReturningPlayer();
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		ContinueToPeriod(game);
		GameRun.RunOutClock(game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PeriodOneTwoOverScreen>() != null, 300));   // between periods the HUD shows
		var listener = Camera.main.GetComponent<AudioListener>();
		Tap.On("BasicCurrency", scene.Hud);
		EngineHost.RunFrames(3);
		Assert.NotNull(Object.FindObjectOfType<StoreController>());
		Assert.False(listener.enabled);
		Tap.On("button_closestore", scene.Hud);
		Assert.True(listener.enabled);
	}

	[Fact]
	public void VersusRematchFromTheGameOverScreenStartsANewGameOfTheSamePlayers()
	{
		ReturningPlayer();
		ServerTests.GotoVersus(Object.FindObjectOfType<MainMenuSceneController>(), true);
		GameSceneController scene = null;
		NotificationCenter.DefaultCenter.AddObserver(n => scene = (GameSceneController)n.Sender, GameSceneController.GameSceneLoadedNotification);
		Tap.On("button_smash");
		Assert.True(EngineHost.RunUntil(() => scene != null, 300));
		var (first, game) = (scene, scene.Game);
		EngineHost.FrameStep = 0.1f;   // game time passes faster
		while (!game.GameOver)
		{
			ContinueToPeriod(game);   // the next player's power-ups
			GameRun.RunOutClock(game);
		}
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<VersusGameOverScreen>() != null, 300));
		EngineHost.RunFrames(100);   // the scores count up
		Tap.On("button_rematch");
		Assert.True(EngineHost.RunUntil(() => scene != first, 300));
		Assert.IsType<VersusGame>(scene.Game);
		Assert.Same(game.Players, scene.Game.Players);
		Assert.Empty(exceptions);
	}

	/// <summary>The player's slap shot through what the collider is on; the shot ends when the shooter is done.</summary>
	internal static void ShootAt(GameSceneController scene, Component at)
	{
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 300));
		GameRun.SwipeThrough(scene, at.GetComponent<Collider>().bounds.center, true);
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase != GamePhase.Shooting, 300));
	}

	[Fact]
	public void SharpShotTargetHitByThePuckScoresItsValueOnTheHud()
	{
		var save = ReturningPlayer(GameRun.Config(null, ("bonusGames", GameRun.D(("sharpShot", GameRun.D(("prizes", GameRun.L(GameRun.D(("currency", "basic"), ("quantity", 300))))))))));
		var game = (SharpShotGame)BonusGame.NewInstance(BonusGame.Kind.SharpShot, save);
		var scene = Play(save, game);
		TargetDisplayer target = null;   // one crossing the goal, not about to leave: the player leads it by the puck's flight
		Assert.True(EngineHost.RunUntil(() => game.GamePhase == GamePhase.Aiming && (target = Object.FindObjectsOfType<TargetDisplayer>().FirstOrDefault(t => Mathf.Abs(t.Position.z) < 10f)) != null, 500));
		var shown = Object.FindObjectsOfType<TargetDisplayer>().Where(t => Mathf.Abs(t.Position.z) < 15f).ToDictionary(t => t, t => t.BaseScore);
		Assert.True(target.BaseScore > 0);
		GameRun.SwipeThrough(scene, target.Position + target.Velocity * (Vector3.Distance(scene.Puck.transform.position, target.Position) / 40f), true);
		Assert.True(EngineHost.RunUntil(() => shown.Keys.Any(t => t == null), 100));   // shattered (it, or one crossing before it)
		Assert.Equal(shown.Where(t => t.Key == null).Sum(t => t.Value), game.CurrentScore);
		EngineHost.RunFrame();
		var digits = Object.FindObjectOfType<SharpShotUpdateHud>().ScoreCounter.GetComponent<CharacterArrayTextField>();
		Assert.Equal(game.CurrentScore.ToString(), digits.Text);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void DailySmashIceBlockBrokenByThePuckEndsTheSmashWithItsPrizeShown()
	{
		var day = GameRun.L(GameRun.D(("weight", 1.0), ("coins", 1), ("shields", 1)));
		var save = ReturningPlayer(GameRun.Config(null, ("dailySmash", GameRun.D(("prizeLists", GameRun.D(("coins", GameRun.L(GameRun.D(("currency", "basic"), ("quantity", 500)))),
			("shields", GameRun.L(GameRun.D(("currency", "premium"), ("quantity", 10)))))), ("days", GameRun.L(day, day, day, day, day, day, day))))));
		long basicBefore = save.Currency.Basic.Balance;
		GameplayConfigurationConstants.Instance.DailySmashTime = 60f;   // tuned as the design console does: time for blocks in front of both prizes
		GameRun.MenuAgain();   // a returning player's menu shows the daily smash
		Tap.On("button_dailysmash");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DailySmashStartDialog>() != null, 500));
		var scene = Object.FindObjectOfType<GameSceneController>();
		EngineHost.RunFrames(10);
		Tap.On("button_smash", Object.FindObjectOfType<DailySmashStartDialog>());
		Assert.True(EngineHost.RunUntil(() => scene.Game.PeriodStarted, 500));
		EngineHost.FrameStep = Time.fixedDeltaTime;
		foreach (var block in Object.FindObjectsOfType<DailySmashIceBlockDisplayer>().Where(b => b.IceBlock.Prize != null).ToList())
		{
			while (block.IceBlock.HitPoints > 0) ShootAt(scene, block);   // a slap shot takes two of its six points (or of a block's in front)
			Assert.False(block.gameObject.activeSelf);   // broken
		}
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DailySmashPrizeDialogPrizeDisplayer>() != null, 300));
		EngineHost.RunFrames(20);
		// each prize in its own copy of the displayer, showing only its own objects (named after its type) and count
		var shown = Object.FindObjectsOfType<DailySmashPrizeDialogPrizeDisplayer>().Select(d => string.Join(",", d.GetComponentsInChildren<Rebar.Ui.TextBox>()
			.Where(t => t.name == "QuantityText").Select(t => t.transform.parent.name + " " + t.Text)));
		Assert.Equal(new[] { "CurrencyBasic 1", "CurrencyPremium 1" }, shown.OrderBy(s => s));
		Assert.Equal(basicBefore + 500, save.Currency.Basic.Balance);
		// smash again: no video comes (the ad stand-in has no fill), so the player is offered to pay in silver pucks instead
		Tap.On("SmashAgain");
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

		while (game.Prize == null) ShootAt(scene, Object.FindObjectOfType<SiegeTreasureChestDisplayer>());   // through the ice in the way
		Assert.Equal(300, (int)game.Prize.Quantity);
		Assert.True(EngineHost.RunUntil(() => game.PeriodOver, 5));   // taken: the siege ends with the shot
		Assert.Contains(blocks, b => b.IceBlock.HitPoints == 0);   // the blast broke the blocks near the chest
		Assert.Empty(exceptions);
	}

	[Fact]
	public void BonusGameDialogOnTheLadderSpinsToTheSeriesGameThenItsPlayButtonStartsIt()
	{
		var save = ReturningPlayer();
		save.GameData.Season.SeriesNumber = 7;   // the ladder's first bonus game
		Tap.On("button_play");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		CloseDialogs();
		Tap.On("button_smash");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<Dialog>() != null, 300));
		if (Object.FindObjectOfType<DialogOld>() is DialogOld later) Tap.On("Button1", later);   // "Content Available" (once a run): later
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameDialog>() != null, 300));
		var dialog = Object.FindObjectOfType<BonusGameDialog>();
		Assert.False(dialog.Buttons.Single().interactable);   // spinning
		Assert.True(EngineHost.RunUntil(() => dialog.Buttons.Single().interactable, 300));
		Assert.Equal(dialog.Spinner.Info[dialog.Spinner.SelectedGame].Name, dialog.Spinner.GameNameTextBox.Text);
		Assert.Same(dialog.Spinner.Info[dialog.Spinner.SelectedGame].Icon, dialog.Spinner.Displayers[2].sprite);

		Tap.On("Play", dialog);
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
			ContinueToPeriod(game);   // the next player's power-ups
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

	/// <summary>The player swipes a shot wide of the goal, or through the point; the shot ends.</summary>
	internal static void Shoot(GameSceneController scene, bool slap, Vector3? through = null)
	{
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 300));
		if (through is Vector3 point) GameRun.SwipeThrough(scene, point, slap);
		else GameRun.SwipeAt(scene, 3f, 0.5f, slap);
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase != GamePhase.Shooting, 300));
	}

	[Fact]
	public void TutorialRunsThroughItsModulesToThePayoutAndTheLadder()
	{
		var save = GameRun.Start(GameRun.Config());
		MessageQueue.SystemMessages.Clear();
		Tap.On("button_play");   // a new player: the locker room first
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 500));
		EngineHost.RunFrames(10);
		Tap.On("button_next");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<GameSceneController>() != null, 500));
		var scene = Object.FindObjectOfType<GameSceneController>();
		var game = Assert.IsType<TutorialGame>(scene.Game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DialogOld>() != null, 500));   // the coach's intro
		Tap.On("button_confirm", Object.FindObjectOfType<DialogOld>());
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TutorialModule>() is AnyShotTutorialModule, 100));

		Shoot(scene, false);   // any shot
		Assert.IsType<WristShotTutorialModule>(Object.FindObjectOfType<TutorialModule>());
		Shoot(scene, false);
		Shoot(scene, true);
		for (int i = 0; i < 3; i++)   // at the top of the target shown, on its outer side: over and past the goalie's pads
		{
			Collider shown = null;   // the one not broken
			Assert.True(EngineHost.RunUntil(() => (shown = Object.FindObjectsOfType<TargetBehavior>().Select(t => t.GetComponent<Collider>()).FirstOrDefault(c => c.enabled)) != null, 100));
			EngineHost.RunFrame();   // it takes its place in the goal
			var target = shown.bounds;
			Shoot(scene, false, new Vector3(target.center.x, target.max.y - 0.01f, target.center.z + (target.center.z < 0f ? -0.14f : 0.14f)));
		}
		Assert.IsType<StreakTutorialModule>(Object.FindObjectOfType<TutorialModule>());
		for (int i = 0; i < 3; i++) GameRun.Shot(scene, true);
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
