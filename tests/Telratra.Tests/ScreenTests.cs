using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The game scene's screens, ended through their buttons and the device's back key.</summary>
public class ScreenTests : EngineTest
{
	[Fact]
	public void BackInPlayPausesTheGameAndBackAgainResumesIt()
	{
		var save = GameRun.Start(GameRun.Config());
		save.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		Assert.True(EngineHost.RunUntil(() => { if (Object.FindObjectOfType<GameSceneDialogScreen>() is { } s) GameRun.GoOn(s); return game.PeriodStarted; }, 1000));

		EngineHost.ReleaseKey(KeyCode.Escape);   // the device's back key
		EngineHost.RunFrames(2);
		Assert.True(scene.Paused);
		Assert.NotNull(GameObject.Find("pausescreen"));
		EngineHost.ReleaseKey(KeyCode.Escape);
		EngineHost.RunFrames(2);
		Assert.False(scene.Paused);
		Assert.Null(GameObject.Find("pausescreen"));
	}

	[Fact]
	public void ANewPlayersPowerUpHintHoldsTheScreenUntilBackClosesIt()
	{
		var save = GameRun.Start(GameRun.Config());   // the power-ups not yet shown him
		var game = new SeasonGame(save);
		GameRun.OpenScene(save, game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<VsScreen>() != null, 100));
		Tap.On("button_smash");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PeriodEndHint>() != null, 300));
		var screen = Object.FindObjectOfType<PeriodOneTwoOverScreen>();
		for (int i = 0; i < 3; i++) { Tap.On("button_next", screen); EngineHost.RunFrames(10); }
		Assert.True(screen != null);   // the hint holds it (no power-up here to pick: it would hold it for good)

		Tap.On("button_back", screen);
		Assert.Null(Object.FindObjectOfType<PeriodEndHint>());
		for (int i = 0; i < 3 && screen != null; i++) { Tap.On("button_next", screen); EngineHost.RunFrames(10); }
		Assert.True(EngineHost.RunUntil(() => game.PeriodStarted, 500));
	}

	[Fact]
	public void AfterThreeLossesWithTheDefaultItemsThePowerUpScreenComesUpThoughTheHintsItemIsNotInTheInventory()
	{
		var save = GameScenePartsTests.ReturningPlayer();   // a configuration with no inventory: no item for the loss-streak hint
		var thrown = new List<string>();
		Application.logMessageReceived += (condition, stackTrace, type) => { if (type == LogType.Exception) thrown.Add(condition); };
		SeasonGame.LossStreakWithDefaultItems = 3;   // three games lost with the default puck and stick
		var game = new SeasonGame(save);
		GameRun.OpenScene(save, game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<VsScreen>() != null, 100));
		Tap.On("button_smash");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PeriodOneTwoOverScreen>() != null, 300));
		Assert.Empty(thrown);
		GameScenePartsTests.ContinueToPeriod(game);   // its next goes on to the period
	}
}
