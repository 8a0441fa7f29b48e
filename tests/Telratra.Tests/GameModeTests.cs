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

	/// <summary>A verdict as the puck analyzer gives it: it always tells whether the puck touched a pipe.</summary>
	public static Dictionary<string, object> Verdict(params (string, object)[] details)
	{
		var verdict = D(details);
		verdict["TouchedPipe"] = false;
		return verdict;
	}

	/// <summary>One shot as the scene takes it: shot, judged by the puck analyzer, reset when the puck is done.</summary>
	public static void Shot(GameSceneController scene, bool goal, Dictionary<string, object> judged = null)
	{
		scene.Shoot(ShotType.Wrist);
		judged ??= Verdict((GameEvents.LocationInGoalKey, new Vector2(0.5f, 0.5f)));
		if (goal) scene.Game.Scored(judged); else scene.Game.GoalNotScored(judged);
		EngineHost.RunUntil(() => !scene.WaitingForShotToFinish, 100);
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
		Assert.Equal(6, game.GetShotsTaken(SeasonGame.HumanPlayerIndex, 2, true));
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
		EngineHost.RunFrame();   // the target takes its place in the goal
		var target = game.AllPlays.SelectMany(p => p.Targets).Single();

		scene.Shoot(ShotType.Wrist);
		int multiplier = game.CurrentMultiplier;
		// the puck hits it (its front, short of the goal line)
		var puck = scene.Puck.GetComponent<Rigidbody>();
		puck.position = UnityEngine.Object.FindObjectOfType<TargetBehavior>().transform.position + new Vector3(0.05f, 0f, 0f);
		puck.velocity = new Vector3(-30f, 0f, 0f);
		EngineHost.RunFrame();
		game.Scored(GameRun.Verdict((GameEvents.LocationInGoalKey, new Vector2(0.5f, 0.5f))));

		Assert.Equal(100 * multiplier + multiplier, game.CurrentPeriodScore);
		Assert.Equal(1, game.GetTargetsBroken(0, 0, false));
		Assert.Empty(game.AllPlays.SelectMany(p => p.Targets));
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
	public void DailySmashGrantsThePrizesOfTheBrokenIceBlocks()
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
		scene.Shoot(ShotType.Slap);
		for (int i = 0; i < 10; i++)
			if (game.GetIceBlock(i).Prize != null) game.GetIceBlock(i).TakeDamage(6, Vector3.zero);
		game.GoalNotScored(new Dictionary<string, object>());
		Assert.True(EngineHost.RunUntil(() => game.GameOver, 100));   // the reset after the shot ends the smash

		Assert.Equal(3, game.PrizesWon.Length);
		Assert.Equal(basicBefore + 1500, save.Currency.Basic.Balance);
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
	public void HardestShotPrizeGoesByTheSpeedOfTheHardestGoal()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("hardestShot", D(("prizes", L(Coins(100), Coins(200))), ("speeds", L(20, 40))))))));
		var game = (HardestShotGame)BonusGame.NewInstance(BonusGame.Kind.HardestShot, save);
		Assert.Equal(GameType.HardestShot, GameRun.OpenScene(save, game).Type);
		game.StartPeriod();
		game.Shoot(ShotType.Slap, 45f);
		game.GoalNotScored(new Dictionary<string, object>());   // a miss does not count, however hard
		game.Shoot(ShotType.Slap, 30f);
		game.Scored(GameRun.Verdict());
		Assert.Equal(30f, game.HardestShot);
		Assert.Equal(100, (int)game.Prize.Quantity);
	}

	[Fact]
	public void OnslaughtPrizeGoesByGoalsScored()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("onslaught", D(("prizes", L(Coins(100), Coins(200))), ("goals", L(1, 2))))))));
		var game = (OnslaughtGame)BonusGame.NewInstance(BonusGame.Kind.Onslaught, save);
		Assert.Equal(GameType.Onslaught, GameRun.OpenScene(save, game).Type);
		game.StartPeriod();
		for (int i = 0; i < 2; i++) {
			game.Shoot(ShotType.Wrist, 20f);
			game.Scored(GameRun.Verdict());
			game.Scored(GameRun.Verdict());   // one verdict per shot
		}
		Assert.Equal(2, game.Goals);
		Assert.Equal(200, (int)game.Prize.Quantity);
	}

	[Fact]
	public void BottleBashCountsShotsThatHitAWaterBottle()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("bottleBash", D(("prizes", L(Coins(100))), ("bottles", L(2))))))));
		var game = (BottleBashGame)BonusGame.NewInstance(BonusGame.Kind.BottleBash, save);
		Assert.Equal(GameType.BottleBash, GameRun.OpenScene(save, game).Type);
		game.StartPeriod();
		game.Shoot(ShotType.Wrist, 20f);
		game.GoalNotScored(new Dictionary<string, object> { { GameEvents.TouchedWaterBottleKey, true } });
		Assert.False(game.Won);
		game.Shoot(ShotType.Wrist, 20f);
		game.Scored(GameRun.Verdict((GameEvents.TouchedWaterBottleKey, true)));
		Assert.Equal(2, game.BottlesHit);
		Assert.True(game.Won);
	}

	[Fact]
	public void BullseyeGoalScoresByItsRingAndPaysThePointsInCoins()
	{
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", D(("bullseye", D(("ringPoints", L(50, 20, 5))))))));
		var game = (BullseyeGame)BonusGame.NewInstance(BonusGame.Kind.Bullseye, save);
		Assert.Equal(GameType.Bullseye, GameRun.OpenScene(save, game).Type);
		game.StartPeriod();
		game.Shoot(ShotType.Wrist, 20f);
		game.Scored(GameRun.Verdict((GameEvents.LocationInGoalKey, new Vector2(0.5f, 0.55f))));
		game.Shoot(ShotType.Wrist, 20f);
		game.Scored(GameRun.Verdict((GameEvents.LocationInGoalKey, new Vector2(0.95f, 0.5f))));
		Assert.Equal(55, game.Points);
		Assert.Equal(Prize.Type.CurrencyBasic, game.Prize.PrizeType);
		Assert.Equal(55, (int)game.Prize.Quantity);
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
