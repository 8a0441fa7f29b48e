using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The opponent's total between periods and the console's game upload, each driven from the start.</summary>
public class PeriodScoreAndDataRecoveryTests : EngineTest
{
	/// <summary>
	/// After a season game's first period, the screen before the second shows the computer's first period (its scores
	/// are set in advance) and its total after that period, not after the next one.
	/// </summary>
	[Fact]
	public void TheOpponentsTotalBetweenPeriodsIsItsScoreAfterThePeriodsItFinished()
	{
		var score = GameRun.Value(1000);   // the opponent may or may not be a playoff team
		var save = GameScenePartsTests.ReturningPlayer(GameRun.Config(GameRun.D(("OpponentScore", GameRun.D(("RegularSeasonGame", score), ("RegularSeasonPlayoffTeamGame", score))))));
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		GameScenePartsTests.ContinueToPeriod(game);
		GameRun.Shot(scene, true);
		GameRun.RunOutClock(game);

		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PeriodOneTwoOverScreen>() != null, 300));
		var screen = Object.FindObjectOfType<PeriodOneTwoOverScreen>();
		EngineHost.RunFrames(100);   // past its animations
		Assert.Equal(game.GetScore(game.AwayPlayerIndex, 0, false).ToString("N0"), screen.OpposingScoreP1.Text);
		Assert.Equal("-", screen.OpposingScoreP2.Text);
		Assert.Equal(game.GetScore(game.AwayPlayerIndex, 0, true).ToString("N0"), screen.OpposingScoreTotal.Text);
		Assert.Empty(exceptions);
	}

	/// <summary>
	/// The design console's Data Recovery: the local game, never signed in to Facebook, is loaded with a warning, and its
	/// upload is refused.
	/// </summary>
	[Fact]
	public void TheConsoleRefusesToUploadAGameWithoutAFacebookSignIn()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		Start();
		Tap.On("button_console");
		var console = GameObject.Find("button_console").GetComponent<DesignConsoleDisplayer>();
		DesignConsoleTests.Press("Data Recovery");
		DesignConsoleTests.Press("Load data from local game");
		Assert.Equal("Not signed into Facebook.", console.CurrentScreen.WindowTitle);   // the warning, over the loaded data
		foreach (var title in new[] { "Back", "Upload...", "Upload Modified Data Now" }) DesignConsoleTests.Press(title);
		Assert.Equal("Data without a Facebook sign in cannot be uploaded.", DesignConsoleTests.Controls(console.CurrentScreen).OfType<DesignConsoleTextControl>().Single().Text);
		Assert.Empty(exceptions);
	}
}
