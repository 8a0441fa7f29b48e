/*
 * Checks that animations the game waits on finish by themselves, by running the engine frame by
 * frame. Each test acts through a tap or a click, then uses EngineHost.RunUntil with a frame limit
 * to wait for a dialog, effect or overlay to appear or to go. Most tests end by asserting that no
 * exception was logged. AnimTests works from the started main menu, while AnimGameTests builds its
 * own save with GameRun and opens the game scene directly.
 */
using PlayerHost;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The animations that the code waits on end by themselves: the builders' animators play the clips with their events.</summary>
public class AnimTests : StartedGameTest
{
	[Fact]
	public void TheSettingsButtonClosesTheSettingsThroughTheirClosingAnimation()
	{
		var button = GameObject.Find("button_settings").GetComponent<Rebar.Ui.Button>();
		button.Click();
		// Lets the settings menu open before the same button is clicked again to close it.
		EngineHost.RunFrames(3);
		Assert.NotNull(Object.FindObjectOfType<SettingsMenu>());
		button.Click();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<SettingsMenu>() == null, 100));
		// Besides the menu object being gone, the displayer's own open state must have been
		// cleared.
		Assert.False(Object.FindObjectOfType<MainMenuSceneController>().SettingsDisplayer.IsOpen);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void CreditsCloseTheSettingsAndShow()
	{
		Tap.On("button_settings");
		EngineHost.RunFrames(3);
		// The Credits button is looked up by its path under the instantiated settings menu clone.
		GameObject.Find("menu_settings(Clone)/MenuWithVibration/Credits").GetComponent<Rebar.Ui.Button>().Click();
		// Both conditions are checked in one wait, so the settings must be gone by the time the
		// credits dialog is up.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<SettingsMenu>() == null && Object.FindObjectOfType<CreditsDialog>() != null, 100));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void ADismissedPlayRewardLeavesAfterItsClosingAnimation()
	{
		RedeemCode("FREEPUCKS");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PlayRewardDialog>() != null, 100));
		EngineHost.RunFrames(60);   // it has opened
		Object.FindObjectOfType<PlayRewardDialog>().Buttons[0].Click();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PlayRewardDialog>() == null, 100));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheRungBeatenSinceTheLastVisitTellsTheLadderWhichShowsTheTeamPlayHint()
	{
		Save.Prefs.PlayedTutorial = true;
		Save.GameData.SetPlayerTeamIdentifier(Team.DefaultTeam.Identifier);
		foreach (var seen in new[] { "ShopTutorialDialog", "FacebookSignInDialog", "LadderIntroDialog" }) Save.Prefs.SetHasSeenTutorial(seen, true);
		// Starts one series below the hint threshold; the increment below then makes the count
		// equal LadderController.TeamPlayFirstHint on the return visit.
		Save.GameData.Season.SeriesNumber = LadderController.TeamPlayFirstHint - 1;
		Tap.On("button_play");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 300));
		// Lets the first ladder visit run before the series count changes.
		EngineHost.RunFrames(100);
		Save.GameData.Season.SeriesNumber++;   // a series won: the game returns to the ladder
		UnityEngine.SceneManagement.SceneManager.LoadScene("LadderScene");
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("teamplayForeshadow_coach_2"), 300));
		Assert.Empty(exceptions);
	}
}

/// <summary>The game scene's animations that end by themselves.</summary>
public class AnimGameTests : EngineTest
{
	[Fact]
	public void ATargetsScorePopsUpWhereThePuckHitsItAndGoesAway()
	{
		var exceptions = new List<string>();
		// Collects each logged exception with its stack trace for the final assert.
		Application.logMessageReceived += (condition, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace); };
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", GameRun.D(("sharpShot", GameRun.D(("prizes", GameRun.L())))))));
		var game = (SharpShotGame)BonusGame.NewInstance(BonusGame.Kind.SharpShot, save);
		var scene = GameRun.OpenScene(save, game);
		Assert.True(EngineHost.RunUntil(() => game.PeriodStarted && Object.FindObjectOfType<TargetDisplayer>() != null, 1000));   // the intro, the countdown, a target
		EngineHost.FrameStep = Time.fixedDeltaTime;   // one physics step a frame
		TargetDisplayer target = null;   // the player's slap shot at one not about to leave, leading it by the puck's flight
		// Each frame picks a target whose z is within 10 of zero.
		Assert.True(EngineHost.RunUntil(() => (target = Object.FindObjectsOfType<TargetDisplayer>().FirstOrDefault(t => Mathf.Abs(t.Position.z) < 10f)) != null, 500));
		// Leads the target by its velocity times the puck's flight time, taken as distance over
		// 40; at a distance of 20 the lead is half a second of the target's motion.
		GameRun.SwipeThrough(scene, target.Position + target.Velocity * (Vector3.Distance(scene.Puck.transform.position, target.Position) / 40f), true);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TargetTextEffect>() != null, 50));
		// The score text and its points holder must both have gone.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TargetTextEffect>() == null && GameObject.Find("Target points display holder") == null, 200));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheOverlayOverTheScreensBeforeAPeriodGoesWhenTheyAreDone()
	{
		var save = GameRun.Start(GameRun.Config());
		save.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);
		var game = new SeasonGame(save);
		GameRun.OpenScene(save, game);
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("Overlay(Clone)") != null, 100));   // over the VS screen
		// Each frame, any dialog screen found is passed to GameRun.GoOn, until the period starts.
		Assert.True(EngineHost.RunUntil(() => { if (Object.FindObjectOfType<GameSceneDialogScreen>() is { } s) GameRun.GoOn(s); return game.PeriodStarted; }, 1000));
		Assert.Null(GameObject.Find("Overlay(Clone)"));
	}
}
