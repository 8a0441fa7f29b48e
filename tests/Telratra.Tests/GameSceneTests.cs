using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The game scene's own parts: shots the player swipes, the puck flying and the puck analyzer judging it, the pause and
/// the period-over dialog.
/// </summary>
public class GameSceneTests : EngineTest
{
	/// <summary>
	/// Set per test by OpenSeasonGame, or by the season-game tests that open their own scene.
	/// </summary>
	GameSceneController scene;
	SeasonGame game;
	/// <summary>
	/// Gathers both goal verdicts so that Verdict can require exactly one per shot.
	/// </summary>
	readonly List<Notification> verdicts = new List<Notification>();

	void OpenSeasonGame()
	{
		var save = GameRun.Start(GameRun.Config());
		game = new SeasonGame(save);
		scene = GameRun.OpenScene(save, game);
		// The frame limits given to RunUntil below therefore count physics steps.
		EngineHost.FrameStep = Time.fixedDeltaTime;   // one physics step a frame
		game.StartPeriod();
		GameRun.InReach(scene);
		// Filtered to game.Events as sender, so only this game's verdicts are gathered.
		NotificationCenter.DefaultCenter.AddObserver(verdicts.Add, "GameEventGoalScored", game.Events);
		NotificationCenter.DefaultCenter.AddObserver(verdicts.Add, "GameEventGoalNotScored", game.Events);
	}

	/// <summary>The side of the goal the puck is shot from (the goalie's pad there, the post there).</summary>
	float Near => scene.Puck.transform.position.z < 0f ? -1f : 1f;

	/// <summary>The player's swipe (at the goal line, side and height given, or through a point), judged by the analyzer.</summary>
	Notification Verdict(Action swipe)
	{
		swipe();
		// Waits at most 200 frames. Assert.Single then fails if the shot was judged twice.
		Assert.True(EngineHost.RunUntil(() => verdicts.Count > 0, 200));
		return Assert.Single(verdicts);
	}

	[Fact]
	public void PuckSwipedIntoTheMouthIsAGoalWhereItCrossedTheLine()
	{
		OpenSeasonGame();
		// Multiplying by Near keeps the shot on the puck's side of the goal.
		float side = Near * 0.7f;   // past the goalie's pad
		var verdict = Verdict(() => GameRun.SwipeAt(scene, side, 0.5f));

		Assert.Equal("GameEventGoalScored", verdict.Name);
		var inGoal = (Vector2)verdict.UserInfo[GameEvents.LocationInGoalKey];
		// The goal's middle maps to 0.5 across. With side 0.7 and a goal 2 wide, the expected x is
		// 0.35 + 0.5 = 0.85, give or take 0.03.
		Assert.InRange(inGoal.x, side / scene.ArenaConstants.GoalSize.x + 0.47f, side / scene.ArenaConstants.GoalSize.x + 0.53f);
		Assert.InRange(inGoal.y, 0.47f / scene.ArenaConstants.GoalSize.y, 0.53f / scene.ArenaConstants.GoalSize.y);
		Assert.Equal(1, game.ShotsMadeThisPeriod);
	}

	[Fact]
	public void PuckSwipedWideOfThePostIsAMissByTheDistanceOutsideIt()
	{
		OpenSeasonGame();
		var verdict = Verdict(() => GameRun.SwipeAt(scene, Near * 2f, 0.5f));

		Assert.Equal("GameEventGoalNotScored", verdict.Name);
		var missedBy = (Vector2)verdict.UserInfo["MissedBy"];
		// Multiplying by Near makes the distance positive on either side. A shot 2 out past a goal
		// 2 wide misses by 2 − 1 = 1 beyond the post.
		Assert.InRange(missedBy.x * Near, 2f - scene.ArenaConstants.GoalSize.x / 2 - 0.05f, 2f - scene.ArenaConstants.GoalSize.x / 2 + 0.05f);
		// At height 0.5 the shot is inside the goal's height, so it misses only sideways.
		Assert.Equal(0f, missedBy.y);
		Assert.Equal(0, game.ShotsMadeThisPeriod);
	}

	[Fact]
	public void PuckSwipedAtTheGoaliesPadIsASave()
	{
		OpenSeasonGame();
		// The near pad's centre has the same z sign as Near. Single throws unless exactly one pad
		// matches.
		var pad = Object.FindObjectsOfType<Collider>().Single(c => c.sharedMaterial == scene.GoaliePadMaterial && c.bounds.center.z * Near > 0f);
		var verdict = Verdict(() => GameRun.SwipeThrough(scene, pad.bounds.center));

		Assert.Equal("GameEventGoalNotScored", verdict.Name);
		// A save is not a wide shot, so it carries no MissedBy.
		Assert.False(verdict.UserInfo.ContainsKey("MissedBy"));
		Assert.True((bool)verdict.UserInfo[GameEvents.TouchedGoalieKey]);
	}

	[Fact]
	public void SeasonGameThatGainsALevelShowsTheLevelReachedOnItsLevelUpScreen()
	{
		// Win and lose award the same amount, so the level is gained whatever the result.
		var experience = GameRun.D(("Win", GameRun.Value(910)), ("Lose", GameRun.Value(910)));   // level 2 starts at 910
		var save = GameRun.Start(GameRun.Config(GameRun.D(("Experience", experience))));
		save.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);
		game = new SeasonGame(save);
		GameRun.OpenScene(save, game);
		while (!game.GameOver)   // the player taps through the screens before each period, then the clock runs out
		{
			GameScenePartsTests.ContinueToPeriod(game);
			GameRun.RunOutClock(game);
		}
		// The game-over screen is tapped past inside the predicate on each frame, because the
		// level-up screen only follows it.
		Assert.True(EngineHost.RunUntil(() => { if (Object.FindObjectOfType<SeasonGameOverScreen>() is { } s) Tap.On("button_next", s); return Object.FindObjectOfType<SeasonGameLevelUpScreen>() != null; }, 500));
		Assert.Equal("2", Object.FindObjectOfType<SeasonGameLevelUpScreen>().LevelLabel.Text);
	}

	[Fact]
	public void SeasonGameWonAgainstAPlayoffTeamDoesNotShowTheToughTeamsDialogOnceBothAreSeen()
	{
		var save = GameScenePartsTests.ReturningPlayer();
		save.Prefs.SetHasSeenTutorial("PostToughTeamsWinDialog", true);
		save.Prefs.SetHasSeenTutorial("PostToughTeamsLoseDialog", true);
		// The range stops at SeasonLength − 2 so that n + 1 is still a series of the season. First
		// throws if no series qualifies.
		save.GameData.Season.SeriesNumber = Enumerable.Range(1, Season.SeasonLength - 2)   // a regular-season series against a playoff team, no bonus game around it
			.First(n => SeasonManager.GetSeason(save).IsRegularSeasonSeriesAgainstPlayoffTeam(n) && !Season.HasBonusGame(n) && !Season.HasBonusGame(n + 1));
		var shown = new List<string>();
		// No sender filter, so messages from every queue are recorded.
		NotificationCenter.DefaultCenter.AddObserver(n => shown.Add(((IQueueableMessage)n.UserInfo[MessageQueue.MessageKey]).ID), MessageQueue.WillDisplayMessageNotification);
		game = new SeasonGame(save);
		scene = GameRun.OpenScene(save, game);
		while (!game.GameOver)   // a goal each period, then the clock runs out
		{
			GameScenePartsTests.ContinueToPeriod(game);
			GameRun.Shot(scene, true);
			GameRun.RunOutClock(game);
		}
		Assert.True(game.PlayerWon());
		// Each frame, every dialog screen is continued until the ladder loads. Unity's overloaded
		// != skips screens already destroyed.
		Assert.True(EngineHost.RunUntil(() => { foreach (var s in Object.FindObjectsOfType<GameSceneDialogScreen>()) if (s != null) GameRun.GoOn(s); return Object.FindObjectOfType<LadderController>() != null; }, 1000));
		GameScenePartsTests.CloseDialogs();
		// Both tough-teams tutorials are marked seen, so their dialog must never be queued.
		Assert.DoesNotContain("tutorial_toughteams_win", shown);
	}

	[Fact]
	public void PredictorFollowsGravityInTheAirAndFrictionOnTheIce()
	{
		// The first vector is the velocity and the second the start position. With gravity −9.81,
		// after 0.5 s: y = 1 + 2.5 − 1.226 ≈ 2.27, x = −5, v.y ≈ 0.095.
		var flying = new FlyingPuckPredictor(new Vector3(-10f, 5f, 0f), new Vector3(0f, 1f, 0f), 0f, 0f, 0.1f);
		Assert.True(flying.GetValues(0.5f, out var v, out var p));
		Assert.InRange(p.y, 1f + 5f * 0.5f + 0.5f * Physics.gravity.y * 0.25f - 0.1f, 1f + 5f * 0.5f + 0.5f * Physics.gravity.y * 0.25f + 0.1f);
		Assert.Equal(-5f, p.x, 1);
		Assert.Equal(5f + Physics.gravity.y * 0.5f, v.y, 1);

		// At 5 m/s against 2·9.81·0.1 ≈ 1.96 m/s², the puck stops after about 2.55 s, so at 5 s it
		// lies still about 6.4 m away.
		var sliding = new FlyingPuckPredictor(new Vector3(-5f, 0f, 0f), Vector3.zero, 0f, 0f, 0.1f);
		Assert.True(sliding.GetValues(5f, out v, out p));
		Assert.Equal(Vector3.zero, v);
		// Stops after v² / 2a, the friction deceleration being 2·g·friction.
		Assert.Equal(-25f / (2f * 2f * -Physics.gravity.y * 0.1f), p.x, 0);
	}

	[Fact]
	public void PauseHoldsTheClockAndAResetAskedMeanwhileRunsOnContinue()
	{
		OpenSeasonGame();
		EngineHost.RunFrames(10);
		NotificationCenter.DefaultCenter.PostNotification(PauseScreenController.PauseGameNotification, null,
			new Dictionary<string, object> { { PauseScreenController.PauseGameStateKey, true } });
		// Read after the pause, so frames while paused must not add to it.
		float elapsed = game.TimeElapsed;
		int resets = 0;
		// Added after pausing, so only the reset asked during the pause is counted.
		NotificationCenter.DefaultCenter.AddObserver(n => resets++, GameEvents.ResetNotification, game.Events);
		// Held while paused. It must run once, right after resuming.
		scene.Reset(false);
		EngineHost.RunFrames(20);
		Assert.True(scene.Paused);
		Assert.Equal(elapsed, game.TimeElapsed);
		Assert.Equal(0, resets);

		NotificationCenter.DefaultCenter.PostNotification(PauseScreenController.PauseGameNotification, null,
			new Dictionary<string, object> { { PauseScreenController.PauseGameStateKey, false } });
		EngineHost.RunFrames(5);
		Assert.True(game.TimeElapsed > elapsed);
		Assert.Equal(1, resets);
	}

	[Fact]
	public void PauseScreenForfeitEndsTheGameAndGoesToTheMainMenu()
	{
		OpenSeasonGame();
		GameObject.Find("button_pause").GetComponent<Rebar.Ui.Button>().Click();
		EngineHost.RunFrames(2);
		Assert.True(scene.Paused);
		Assert.Null(GameObject.Find("button_pause"));   // it hides while the screen shows
		GameObject.Find("button_resume").GetComponent<Rebar.Ui.Button>().Click();
		EngineHost.RunFrames(2);
		Assert.False(scene.Paused);
		Assert.Null(GameObject.Find("pausescreen"));
		GameObject.Find("button_pause").GetComponent<Rebar.Ui.Button>().Click();
		EngineHost.RunFrames(2);
		bool menu = false;
		// Observed before the forfeit so the menu's load notification is not missed.
		NotificationCenter.DefaultCenter.AddObserver(n => menu = true, MainMenuSceneController.LoadedNotification);

		Tap.On("button_forfeit");
		// Button0 of the two-button dialog confirms the forfeit.
		Tap.On("Button0", Object.FindObjectsOfType<Dialog>().Single(d => d.name.StartsWith("genericdialog_2button")));   // "Forfeit Game: Are you sure?"
		Assert.True(EngineHost.RunUntil(() => menu, 200));
		// The run starts with a new save, so one forfeit makes a losing streak of 1.
		Assert.Equal(1, game.SaveGame.Stats.Data.CurrentLosingGameStreak);   // counted a loss
	}

	[Fact]
	public void PeriodOverScreenShowsThePeriodScoresAndContinueClosesIt()
	{
		OpenSeasonGame();
		GameRun.Shot(scene, true);
		// Taken before the clock runs out, to compare with where the screen's count-up ends.
		int score = game.CurrentPeriodScore;
		GameRun.RunOutClock(game);

		var screen = ((GameObject)Object.Instantiate(Resources.Load("VersusGameOverScreen"))).GetComponent<PeriodOverScreen>();
		screen.SetController(scene);
		((IQueueableMessage)screen).Show();
		Assert.Equal("0", screen.ScoreLabelP1.Text);   // the period just shot counts up
		EngineHost.RunFrames(100);
		// N0 gives group separators and no decimals, e.g. 1234 as "1,234" in an English culture.
		Assert.Equal(score.ToString("N0"), screen.ScoreLabelP1.Text);
		Assert.Equal("-", screen.ScoreLabelP2.Text);
		Assert.Equal("0", screen.OpposingScoreP1.Text);   // the computer's period, not shot

		Tap.On("button_next", screen);
		// Unity's overloaded == is true for a destroyed object, which Assert.Null's reference
		// check would miss.
		Assert.True(screen == null);
	}

	[Fact]
	public void BonusGameSpinStopsOnThePickedGameAndNamesIt()
	{
		GameRun.Start(GameRun.Config());
		var dialog = (GameObject)Object.Instantiate(Resources.Load("BonusGameDialog"));   // as the ladder shows it
		var spinner = dialog.GetComponent<BonusGameDialog>().Spinner;
		spinner.SelectedGame = (int)BonusGame.Kind.Siege;

		// Displayers[2] is the middle slot.
		spinner.AnimatedClicks = 7.4f;   // still spinning: the middle shows another game
		EngineHost.RunFrames(2);
		Assert.NotSame(spinner.Info[spinner.SelectedGame].Icon, spinner.Displayers[2].sprite);
		spinner.AnimatedClicks = 0f;     // stopped
		EngineHost.RunFrames(2);
		Assert.Same(spinner.Info[spinner.SelectedGame].Icon, spinner.Displayers[2].sprite);
		spinner.GameSelected();
		Assert.Equal("Siege", spinner.GameNameTextBox.Text);
	}
}
