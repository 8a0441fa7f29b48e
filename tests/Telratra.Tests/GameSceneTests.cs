using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The game scene's own parts: shots judged by the puck analyzer from the puck's samples (physics is not
/// simulated: the test places the puck each physics step), the pause and the period-over dialog.
/// </summary>
public class GameSceneTests : EngineTest
{
	GameSceneController scene;
	SeasonGame game;
	readonly List<Notification> verdicts = new List<Notification>();

	void OpenSeasonGame()
	{
		var save = GameRun.Start(GameRun.Config());
		game = new SeasonGame(save);
		scene = GameRun.OpenScene(save, game);
		EngineHost.FrameStep = Time.fixedDeltaTime;   // one physics step a frame
		game.StartPeriod();
		NotificationCenter.DefaultCenter.AddObserver(verdicts.Add, "GameEventGoalScored", game.Events);
		NotificationCenter.DefaultCenter.AddObserver(verdicts.Add, "GameEventGoalNotScored", game.Events);
	}

	/// <summary>Shoots, then moves the puck through the given samples, one per physics step.</summary>
	void ShootThrough(params (Vector3 position, Vector3 velocity)[] samples)
	{
		scene.Shoot(ShotType.Wrist);
		MoveThrough(samples);
	}

	void MoveThrough(params (Vector3 position, Vector3 velocity)[] samples)
	{
		var body = scene.Puck.GetComponent<Rigidbody>();
		foreach (var (position, velocity) in samples) {
			body.position = position;
			body.velocity = velocity;
			EngineHost.RunFrame();
		}
	}

	Vector3 Goal => scene.ArenaConstants.GoalLocation;

	[Fact]
	public void PuckCrossingTheLineInsideTheMouthIsAGoal()
	{
		OpenSeasonGame();
		var v = new Vector3(-30f, 0f, 0f);
		ShootThrough((Goal + new Vector3(3f, 0.3f, 0.2f), v), (Goal + new Vector3(2.4f, 0.3f, 0.2f), v), (Goal + new Vector3(-0.2f, 0.3f, 0.2f), v));

		Assert.Equal("GameEventGoalScored", Assert.Single(verdicts).Name);
		var inGoal = (Vector2)verdicts[0].UserInfo[GameEvents.LocationInGoalKey];
		Assert.Equal(0.2f / scene.ArenaConstants.GoalSize.x + 0.5f, inGoal.x, 3);
		Assert.Equal(0.3f / scene.ArenaConstants.GoalSize.y, inGoal.y, 3);
		Assert.Equal(1, game.ShotsMadeThisPeriod);
	}

	[Fact]
	public void PuckWideOfThePostIsAMissByTheDistanceOutsideIt()
	{
		OpenSeasonGame();
		var v = new Vector3(-30f, 0f, 0f);
		ShootThrough((Goal + new Vector3(3f, 0.3f, 1.5f), v), (Goal + new Vector3(0.1f, 0.3f, 1.5f), v), (Goal + new Vector3(-0.5f, 0.3f, 1.5f), v));
		EngineHost.RunFrame();

		Assert.Equal("GameEventGoalNotScored", Assert.Single(verdicts).Name);
		var missedBy = (Vector2)verdicts[0].UserInfo["MissedBy"];
		Assert.Equal(1.5f - scene.ArenaConstants.GoalSize.x / 2, missedBy.x, 3);
		Assert.Equal(0f, missedBy.y);
		Assert.Equal(0, game.ShotsMadeThisPeriod);
	}

	[Fact]
	public void PuckStoppedByTheGoalieIsASave()
	{
		OpenSeasonGame();
		var toward = new Vector3(-30f, 0.5f, 0f);
		ShootThrough((Goal + new Vector3(3f, 0.3f, 0.35f), toward), (Goal + new Vector3(1f, 0.3f, 0.35f), toward), (Goal + new Vector3(0.4f, 0.3f, 0.35f), toward));   // on the goalie's pad
		MoveThrough((Goal + new Vector3(1.2f, 0f, 0f), new Vector3(4f, 0f, 0f)), (Goal + new Vector3(1.3f, 0f, 0f), Vector3.zero));
		EngineHost.RunFrame();

		var verdict = Assert.Single(verdicts);
		Assert.Equal("GameEventGoalNotScored", verdict.Name);
		Assert.False(verdict.UserInfo.ContainsKey("MissedBy"));
		Assert.True(scene.PuckCollisions.GetPuckTouched(MaterialType.GoaliePad));
	}

	[Fact]
	public void PredictorFollowsGravityInTheAirAndFrictionOnTheIce()
	{
		var flying = new FlyingPuckPredictor(new Vector3(-10f, 5f, 0f), new Vector3(0f, 1f, 0f), 0f, 0f, 0.1f);
		Assert.True(flying.GetValues(0.5f, out var v, out var p));
		Assert.InRange(p.y, 1f + 5f * 0.5f + 0.5f * Physics.gravity.y * 0.25f - 0.1f, 1f + 5f * 0.5f + 0.5f * Physics.gravity.y * 0.25f + 0.1f);
		Assert.Equal(-5f, p.x, 1);
		Assert.Equal(5f + Physics.gravity.y * 0.5f, v.y, 1);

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
		float elapsed = game.TimeElapsed;
		int resets = 0;
		NotificationCenter.DefaultCenter.AddObserver(n => resets++, GameEvents.ResetNotification, game.Events);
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
		GameObject.Find("button_resume").GetComponent<Rebar.Ui.Button>().Click();
		EngineHost.RunFrames(2);
		Assert.False(scene.Paused);
		Assert.Null(GameObject.Find("pausescreen"));
		GameObject.Find("button_pause").GetComponent<Rebar.Ui.Button>().Click();
		EngineHost.RunFrames(2);
		bool menu = false;
		NotificationCenter.DefaultCenter.AddObserver(n => menu = true, MainMenuSceneController.LoadedNotification);

		Object.FindObjectOfType<PauseScreen>().GotoMainMenu();
		Tap.On("Button0", Object.FindObjectsOfType<Dialog>().Single(d => d.name.StartsWith("genericdialog_2button")));   // "Forfeit Game: Are you sure?"
		Assert.True(EngineHost.RunUntil(() => menu, 200));
		Assert.Equal(1, game.SaveGame.Stats.Data.CurrentLosingGameStreak);   // counted a loss
	}

	[Fact]
	public void PeriodOverScreenShowsThePeriodScoresAndContinueClosesIt()
	{
		OpenSeasonGame();
		GameRun.Shot(scene, true);
		int score = game.CurrentPeriodScore;
		GameRun.RunOutClock(game);

		var screen = ((GameObject)Object.Instantiate(Resources.Load("VersusGameOverScreen"))).GetComponent<PeriodOverScreen>();
		screen.SetController(scene);
		((IQueueableMessage)screen).Show();
		Assert.Equal("0", screen.ScoreLabelP1.Text);   // the period just shot counts up
		EngineHost.RunFrames(100);
		Assert.Equal(score.ToString("N0"), screen.ScoreLabelP1.Text);
		Assert.Equal("-", screen.ScoreLabelP2.Text);
		Assert.Equal("0", screen.OpposingScoreP1.Text);   // the computer's period, not shot

		screen.Continue();
		EngineHost.RunFrame();
		Assert.True(screen == null);
	}

	[Fact]
	public void BonusGameSpinStopsOnThePickedGameAndNamesIt()
	{
		GameRun.Start(GameRun.Config());
		var dialog = (GameObject)Object.Instantiate(Resources.Load("BonusGameDialog"));   // as the ladder shows it
		var spinner = dialog.GetComponent<BonusGameDialog>().Spinner;
		spinner.SelectedGame = (int)BonusGame.Kind.Siege;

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
