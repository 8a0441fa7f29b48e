using PlayerHost;
using Rebar.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game as the program does (to the main menu), gives it a live configuration through
/// Belvaren's test hook (the signed download is not available here) and opens the game scene.
/// </summary>
static class GameRun
{
	public static List<object> L(params object[] items) => new List<object>(items);
	public static Dictionary<string, object> D(params (string, object)[] pairs) => pairs.ToDictionary(p => p.Item1, p => p.Item2);
	/// <summary>A live configuration value from level 0 on.</summary>
	public static List<object> Value(double value) => L(D(("level", 0), ("value", value.ToString(System.Globalization.CultureInfo.InvariantCulture))));

	/// <summary>One play of one fixed target worth 100 points, and the given values and sections.</summary>
	public static Dictionary<string, object> Config(Dictionary<string, object> values = null, params (string, object)[] sections)
	{
		var root = D(("values", values ?? D()), ("events", D()),
			("targets", D(("styles", L(D(("style", "Large"), ("hp", 1), ("value", 100)))),
				("movements", L(D(("type", "Fixed"), ("center", "0,1,0"), ("size", "0,0,0")))))),
			("plays", L(D(("duration", 1), ("movementIDs", L(0)), ("targetIDs", L(0))))),
			("games", L(D(("plays", L(0))))));
		foreach (var s in sections) root[s.Item1] = s.Item2;
		return root;
	}

	public static SaveGame Start(Dictionary<string, object> config)
	{
		GameScenes.Register();
		Assert.True(GameScenes.StartToMainMenu());
		Belvaren.Instance.LoadTestData(config);
		var save = TelratraSaveManager.Instance.CurrentSaveGame;
		save.GameData.SetPlayerTeamIdentifier(Team.Teams[0].Identifier);
		return save;
	}

	/// <summary>A player back for another game: the tutorial played, the first visit's hints seen.</summary>
	public static void Returning(SaveGame save)
	{
		foreach (var seen in new[] { "ShopTutorialDialog", "FacebookSignInDialog", "UsePowerupsTutorialDialog" }) save.Prefs.SetHasSeenTutorial(seen, true);
		save.Prefs.PlayedTutorial = true;
	}

	/// <summary>The main menu loaded again, as a returning player finds it: its buttons show for the player's state.</summary>
	public static MainMenuSceneController MenuAgain()
	{
		bool loaded = false;
		NotificationCenter.DefaultCenter.AddObserver(n => loaded = true, MainMenuSceneController.LoadedNotification);
		SceneLoadHelper.LoadWithBusyIndicator("MainMenu", MainMenuSceneController.LoadedNotification, TelratraSaveManager.Instance.CurrentSaveGame);
		Assert.True(EngineHost.RunUntil(() => loaded, 500));
		EngineHost.RunFrames(3);   // its Start, and the buttons it shows after it
		return UnityEngine.Object.FindObjectOfType<MainMenuSceneController>();
	}

	/// <summary>Loads GameScene with the game, as the ladder and the legal screen do.</summary>
	public static GameSceneController OpenScene(SaveGame save, Game game)
	{
		GameSceneController controller = null;
		NotificationCenter.DefaultCenter.AddObserver(n => controller = (GameSceneController)n.Sender, GameSceneController.GameSceneLoadedNotification);
		SceneLoadHelper.LoadWithOutBusyIndicator("GameScene", GameSceneController.GameSceneLoadedNotification, save,
			new Dictionary<string, object> { { "GameInstance", game } });
		Assert.True(EngineHost.RunUntil(() => controller != null, 100));
		EngineHost.FrameStep = 0.1f;   // game time passes faster; the clock runs on Time.deltaTime
		EngineHost.RunFrames(2);
		return controller;
	}

	/// <summary>
	/// One shot as the player takes it: a swipe at the goal past the goalie's near pad (once in reach of it), or wide of the
	/// near post; the puck flies, the puck analyzer judges it and the scene puts the puck back.
	/// </summary>
	public static void Shot(GameSceneController scene, bool goal)
	{
		if (goal) InReach(scene);
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 300));
		int shots = scene.Game.ShotsThisPeriod;
		SwipeAt(scene, (scene.Puck.transform.position.z < 0f ? -1f : 1f) * (goal ? 0.7f : 3f), 0.5f);
		Assert.Equal(shots + 1, scene.Game.ShotsThisPeriod);
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase != GamePhase.Shooting, 300));
	}

	/// <summary>
	/// Waits for the puck to stand on a spot from which a goal is in reach: from the far end (past the red line) the puck
	/// analyzer judges a lifted shot a miss at once, so the player shoots wide from there until the game moves him.
	/// </summary>
	public static void InReach(GameSceneController scene)
	{
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 300));
		if (scene.Puck.transform.position.x > 0f) Shot(scene, false);
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 300));
		if (scene.Puck.transform.position.x > 0f) InReach(scene);
	}

	/// <summary>
	/// The swipe that aims a shot at the goal line, at the side (z) and height given: the shooting controls aim across by
	/// its slant as seen from the puck and up by its length (108 pixels to a unit of the UI). A quick one is a slap shot.
	/// </summary>
	public static void SwipeAt(GameSceneController scene, float side, float height, bool slap = false)
	{
		Vector3 puck = scene.Puck.transform.position, goal = scene.ArenaConstants.GoalLocation;
		float up = Mathf.Lerp(GameplayConfigurationConstants.Instance.MinSwipeLength, scene.ShootControls.SwipeLengthForCrossbar, (height - goal.y) / scene.ArenaConstants.GoalSize.y);
		var start = new Vector2(960f, 150f);
		Swipe.From(start, start + new Vector2((side - puck.z) / Mathf.Abs(goal.x - puck.x), 1f) * up * 108f, slap ? 0f : 1f);
	}

	/// <summary>The swipe that sends the puck straight through the point (on to the goal line).</summary>
	public static void SwipeThrough(GameSceneController scene, Vector3 point, bool slap = false)
	{
		Vector3 puck = scene.Puck.transform.position;
		Vector3 atLine = puck + (point - puck) * ((puck.x - scene.ArenaConstants.GoalLocation.x) / (puck.x - point.x));
		SwipeAt(scene, atLine.z, atLine.y, slap);
	}

	/// <summary>The player taps the screen shown between or after periods on: the VS screen's smash button, another's next.</summary>
	public static void GoOn(GameSceneDialogScreen screen)
	{
		Tap.On(screen is VsScreen ? "button_smash" : "button_next", screen);
	}

	/// <summary>Runs the period clock out.</summary>
	public static void RunOutClock(Game game)
	{
		Assert.True(EngineHost.RunUntil(() => game.PeriodOver, 5000));
	}
}

public class GameModeTests : EngineTest
{
	static Dictionary<string, object> D(params (string, object)[] pairs) => GameRun.D(pairs);
	static List<object> L(params object[] items) => GameRun.L(items);
	static Dictionary<string, object> Coins(int quantity) => D(("currency", "basic"), ("quantity", quantity));

	[Fact]
	public void SeasonGamePlayedThroughItsPeriodsReachesItsWinnerAndPayouts()
	{
		// the opponent may or may not be a playoff team: both wins pay the same here
		var win = D(("Basic", GameRun.Value(250)));
		var save = GameRun.Start(GameRun.Config(D(("Payouts", D(("RegularSeasonGameWin", win), ("RegularSeasonGameBetterTeamWin", win))))));
		long basicBefore = save.Currency.Basic.Balance;
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		Assert.Equal(GameType.Season, scene.Type);

		for (int period = 0; period < game.PeriodsPerGame; period++) {
			game.StartPeriod();
			Assert.Equal(period, game.CurrentPeriod);
			GameRun.Shot(scene, true);
			GameRun.Shot(scene, false);
			GameRun.RunOutClock(game);
		}

		Assert.True(game.GameOver);
		Assert.Equal(SeasonGame.HumanPlayerIndex, game.GetWinner());
		Assert.Equal(3, game.GetShotsMade(SeasonGame.HumanPlayerIndex, 2, true));
		Assert.True(game.GetShotsTaken(SeasonGame.HumanPlayerIndex, 2, true) >= 6);   // and any shot from the far end
		Assert.Equal(basicBefore + 250, save.Currency.Basic.Balance);
		Assert.Equal(1, save.GameData.Season.SeriesNumber);   // a one-game series won: the ladder moves on
		Assert.Equal(1, save.Stats.Data.GameWins);
	}

	[Fact]
	public void LostPlayoffSeriesOffersAMulliganThatReplaysTheSeries()
	{
		var save = GameRun.Start(GameRun.Config(D(("OpponentScore", D(("PlayoffGame", GameRun.Value(1000)))))));
		var season = save.GameData.Season;
		season.SeriesNumber = 29;   // first playoff series, best of 7
		season.CurrentSeries.Losses = 3;
		var game = new SeasonGame(save);
		Assert.True(game.GetScore(SeasonGame.ComputerPlayerIndex, 2, true) >= 900);

		game.FinishGame(save, game.PlayerWon(), false);
		Assert.True(game.NeedsMulligan);
		game.MulliganChosen(true);
		Assert.False(game.NeedsMulligan);
		Assert.Equal(29, season.SeriesNumber);
		Assert.Equal(1, save.Stats.Data.TotalMulligans);
		Assert.True(season.CurrentSeries.ConsumeMulligan());   // the lost game is taken back
		Assert.Equal(3, season.CurrentSeries.Losses);
	}

	[Fact]
	public void TargetBrokenByAGoalScoresItsValueTimesTheMultiplier()
	{
		var save = GameRun.Start(GameRun.Config());
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		game.StartPeriod();
		GameRun.InReach(scene);
		var target = game.AllPlays.SelectMany(p => p.Targets).Single();   // at the top of the goal
		int multiplier = game.CurrentMultiplier;
		GameRun.SwipeAt(scene, 0f, 1.1f);   // through it, under the crossbar
		Assert.True(EngineHost.RunUntil(() => game.GamePhase != GamePhase.Shooting, 300));

		Assert.Equal(100 * multiplier + multiplier, game.CurrentPeriodScore);
		Assert.Equal(1, game.GetTargetsBroken(0, 0, false));
		Assert.DoesNotContain(target, game.AllPlays.SelectMany(p => p.Targets));
	}

	[Fact]
	public void SwingingTargetMovesInTheGoalUntilAPerkStopsTheTargets()
	{
		var config = GameRun.Config();
		((List<object>)((Dictionary<string, object>)config["targets"])["movements"])[0] = D(("type", "Swing"), ("startDelta", 0));
		var save = GameRun.Start(config);
		var game = new SeasonGame(save);
		GameRun.OpenScene(save, game);
		game.StartPeriod();
		EngineHost.RunFrame();
		var target = game.AllPlays.SelectMany(p => p.Targets).Single();
		var swing = UnityEngine.Object.FindObjectOfType<TargetMovementBehaviorSwing>();
		var start = target.Position;
		EngineHost.RunFrames(5);
		Assert.NotEqual(start, target.Position);
		Assert.Equal(swing.transform.position, target.Position);

		// a stick's perk that sets the targets' global speed to nothing
		Perk.MakePerk(D(("type", "changeValue"), ("name", TargetMovementBehavior.GlobalSpeedKey), ("value", "0")), game.Evaluator).Activate(game);
		var held = target.Position;
		EngineHost.RunFrames(5);
		Assert.Equal(held, target.Position);
	}

	[Fact]
	public void TutorialPracticeModulePaysAndThePayoutDialogShowsThePayout()
	{
		var save = GameRun.Start(GameRun.Config(D(("Payouts", D(("TutorialCompleted", D(("Basic", GameRun.Value(150)))))))));
		long basicBefore = save.Currency.Basic.Balance;
		var game = new TutorialGame(save);
		GameRun.OpenScene(save, game);
		game.StartPeriod();
		// the tutorial's practice module, inactive in its prefab; showing the module activates it
		var module = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("PracticeTutorialModule"))).GetComponent<PracticeTutorialModule>();
		module.GameAdditions = UnityEngine.Object.FindObjectOfType<TutorialGameSceneAdditions>();
		module.ShowModule();
		EngineHost.RunFrames(5);
		Assert.Equal(basicBefore + 150, save.Currency.Basic.Balance);
		Assert.True(save.Prefs.PlayedTutorial);

		GameRun.RunOutClock(game);   // practice complete
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<TutorialPayoutDialog>() != null, 100));
		Assert.Equal("150", UnityEngine.Object.FindObjectOfType<TutorialPayoutDialog>().BasicPayout.Text);
	}

	[Fact]
	public void DailySmashGrantsThePrizeOfEachIceBlockBrokenWhenTheClockRunsOut()
	{
		var day = L(D(("weight", 1.0), ("coins", 3)));
		var save = GameRun.Start(GameRun.Config(null, ("dailySmash", D(("replayCosts", L(1000)),
			("prizeLists", D(("coins", L(Coins(500))))), ("days", L(day, day, day, day, day, day, day))))));
		long basicBefore = save.Currency.Basic.Balance;
		var game = new IceBlockSmashGame(save, false);
		var scene = GameRun.OpenScene(save, game);
		Assert.Equal(GameType.DailySmash, scene.Type);
		Assert.Equal(3, game.TotalPrizes);
		Assert.Equal(1000, game.ReplayCost);

		game.StartPeriod();
		Assert.Equal(1, save.GameData.DailySmash.CompletedDays);
		var blocks = UnityEngine.Object.FindObjectsOfType<DailySmashIceBlockDisplayer>();
		var block = blocks.First(b => b.IceBlock.Prize != null);
		while (block.IceBlock.HitPoints > 0)   // slap shots at it (and at a block in front of it, if one stands there)
		{
			Assert.True(EngineHost.RunUntil(() => game.GamePhase == GamePhase.Aiming, 300));
			GameRun.SwipeThrough(scene, block.GetComponent<Collider>().bounds.center, true);
		}
		GameRun.RunOutClock(game);   // the other prizes stay in their blocks

		int broken = blocks.Count(b => b.IceBlock.Prize != null && b.IceBlock.HitPoints == 0);
		Assert.InRange(broken, 1, 2);
		Assert.Equal(broken, game.PrizesWon.Length);
		Assert.Equal(basicBefore + 500 * broken, save.Currency.Basic.Balance);
	}

	[Fact]
	public void IceBlockBonusGameLeavesTheDailySmashStreakAlone()
	{
		var day = L(D(("weight", 1.0), ("coins", 1)));
		var save = GameRun.Start(GameRun.Config(null, ("dailySmash", D(("prizeLists", D(("coins", L(Coins(5))))), ("days", L(day, day, day, day, day, day, day))))));
		var game = BonusGame.NewInstance(BonusGame.Kind.IceBlockSmash, save);
		var scene = GameRun.OpenScene(save, game);
		Assert.Equal(GameType.IceBlockSmash, scene.Type);
		Assert.Equal(0, save.GameData.DailySmash.CompletedDays);
		game.StartPeriod();
		Assert.Equal(0, save.GameData.DailySmash.CompletedDays);
	}

	[Fact]
	public void DailySmashAfterAPaidReplayAndAWeekAwayStartsANewStreak()
	{
		var day = L(D(("weight", 1.0), ("coins", 1)));
		var save = GameScenePartsTests.ReturningPlayer(GameRun.Config(null, ("dailySmash", D(("prizeLists", D(("coins", L(Coins(5))))), ("days", L(day, day, day, day, day, day, day))))));
		var smash = save.GameData.DailySmash;   // three days played, a replay bought, then a week away
		(smash.CompletedDays, smash.ResetTime, smash.PaidForNextPlay) = (3, TimeUtil.BestGuessCurrentDateTime.AddDays(-8), true);
		GameRun.MenuAgain();
		Tap.On("button_dailysmash");
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<DailySmashStartDialog>() != null, 500));
		EngineHost.RunFrames(10);
		Tap.On("button_smash", UnityEngine.Object.FindObjectOfType<DailySmashStartDialog>());
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameSceneController>().Game.PeriodStarted, 500));
		Assert.Equal(1, save.GameData.DailySmash.CompletedDays);   // more than five days missed: the streak starts again
		Assert.True(save.GameData.DailySmash.ResetTime > TimeUtil.BestGuessCurrentDateTime);
	}

	[Fact]
	public void VersusGameAlternatesTwoPlayersAndRecordsTheWinner()
	{
		var save = GameRun.Start(GameRun.Config());
		VersusGame.ResetWinRecord();
		var game = new VersusGame(save);
		var scene = GameRun.OpenScene(save, game);
		Assert.Equal(GameType.Versus, scene.Type);

		var shooters = new List<int>();
		while (!game.GameOver) {
			game.StartPeriod();
			shooters.Add(game.ActivePlayerIndex);
			GameRun.Shot(scene, game.ActivePlayerIndex == 1);
			GameRun.RunOutClock(game);
		}

		Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, shooters);
		Assert.Equal(1, game.GetWinner());
		Assert.Equal(1, VersusGame.GetWins(1));
		Assert.Equal(0, VersusGame.GetWins(0));
	}

	[Fact]
	public void TutorialClockHoldsUntilPracticeBeginsThenPracticeCompletes()
	{
		var save = GameRun.Start(GameRun.Config());
		var game = new TutorialGame(save);
		var scene = GameRun.OpenScene(save, game);
		Assert.Equal(GameType.Tutorial, scene.Type);
		bool complete = false;
		NotificationCenter.DefaultCenter.AddObserver(n => complete = true, "GameEventPracticeComplete", game.Events);

		game.StartPeriod();
		EngineHost.RunFrames(50);
		Assert.Equal(0f, game.TimeElapsed);

		game.BeginPracticing();
		GameRun.RunOutClock(game);
		Assert.True(complete);
	}

	[Fact]
	public void SharpShotIsWonByScoringThePointsRequired()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("sharpShot", D(("prizes", L(Coins(300)))))))));
		var game = (SharpShotGame)BonusGame.NewInstance(BonusGame.Kind.SharpShot, save);
		Assert.Equal(GameType.SharpShot, GameRun.OpenScene(save, game).Type);
		game.StartPeriod();
		game.HitTarget(SharpShotGame.PointsRequiredToWin - 1);
		Assert.False(game.Won);
		Assert.Null(game.Prize);
		game.HitTarget(1);
		Assert.True(game.Won);
		Assert.Equal(300, (int)game.Prize.Quantity);
	}

	[Fact]
	public void SiegeTreasurePrizeDependsOnHowSoonItIsTaken()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("siege", D(("prizes", L(Coins(300), Coins(200), Coins(100))), ("times", L(10, 5, 5))))))));
		var game = (SiegeGame)BonusGame.NewInstance(BonusGame.Kind.Siege, save);
		Assert.Equal(GameType.Siege, GameRun.OpenScene(save, game).Type);
		Assert.Equal(20f, game.TimeAllowed);

		game.StartPeriod();
		Assert.True(EngineHost.RunUntil(() => game.TimeElapsed > 12f, 500));
		game.GotTreasure();
		Assert.Equal(200, (int)game.Prize.Quantity);
		Assert.True(EngineHost.RunUntil(() => game.PeriodOver, 5));   // taken: the siege ends at once
	}

	[Fact]
	public void BonusGameFinishedUsesATryAndItsPrizeIsGranted()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("onslaught", D(("prizes", L(Coins(400))), ("goals", L(1))))))));
		var season = save.GameData.Season;
		season.SeriesNumber = 7;   // the ladder's first bonus game
		Assert.True(Season.HasBonusGame(season.SeriesNumber));
		long basicBefore = save.Currency.Basic.Balance;
		var game = (OnslaughtGame)BonusGame.NewInstance(BonusGame.Kind.Onslaught, save);
		var scene = GameRun.OpenScene(save, game);
		game.StartPeriod();
		GameRun.Shot(scene, true);
		GameRun.RunOutClock(game);

		Assert.True(game.GameOver);
		Assert.Equal(1, season.BonusGameTries);
		Assert.True(season.FinishedBonusGame);
		Assert.Equal(basicBefore + 400, save.Currency.Basic.Balance);   // paid by the end dialog
	}
}
