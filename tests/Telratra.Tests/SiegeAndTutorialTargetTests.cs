using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Sieges from the design console and the tutorial's target, each driven from the start.</summary>
public class SiegeAndTutorialTargetTests : EngineTest
{
	/// <summary>The design console's Game Play → Bonus Games → Siege, from the console opener of the scene shown.</summary>
	static GameSceneController SiegeFromTheConsole()
	{
		var shown = Object.FindObjectOfType<GameSceneController>();
		var opener = GameObject.Find("button_console").GetComponent<Rebar.Ui.Button>();
		opener.Click();
		foreach (var title in new[] { "Game Play", "Bonus Games", "Siege" }) DesignConsoleTests.Press(title);
		EngineHost.FrameStep = 0.1f;   // game time passes faster
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<GameSceneController>() is var s && s != null && s != shown && s.Game.PeriodStarted, 1000));
		return Object.FindObjectOfType<GameSceneController>();
	}

	/// <summary>
	/// A siege lost at series 0 (no ladder score yet) uses up a try; a second one started from the game scene's console over
	/// the first one's end dialog, won at the chest, shows its own end dialog and pays its prize.
	/// </summary>
	[Fact]
	public void SiegesFromTheDesignConsoleRecordTheirTriesAndEachEndsWithItsDialog()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		var save = GameRun.Start(GameRun.Config(null, ("bonusGames", GameRun.D(("siege", GameRun.D(("prizes", GameRun.L(GameRun.D(("currency", "basic"), ("quantity", 300)))), ("times", GameRun.L(60))))))));
		var scene = SiegeFromTheConsole();
		GameRun.RunOutClock(scene.Game);   // the chest not reached
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>() != null, 300));
		Assert.Equal(1, save.GameData.Season.BonusGameTries);
		Assert.True(save.GameData.Season.FinishedBonusGame);   // Continue goes back to the ladder

		scene = SiegeFromTheConsole();
		long basic = save.Currency.Basic.Balance;
		while (!scene.Game.PeriodOver) GameScenePartsTests.ShootAt(scene, Object.FindObjectOfType<SiegeTreasureChestDisplayer>());   // through the ice to the chest
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>() != null, 300));
		Assert.Equal(basic + 300, save.Currency.Basic.Balance);
		Assert.Empty(exceptions);
	}

	/// <summary>
	/// A new player's tutorial, at its target module: a shot that misses the target leaves it up for another try; the
	/// shot that hits it brings the next target.
	/// </summary>
	[Fact]
	public void TheTutorialsTargetStaysUpAfterAMissUntilItIsHit()
	{
		GameRun.Start(GameRun.Config());
		MessageQueue.SystemMessages.Clear();   // "No Game Data": the signed configuration is not here
		Tap.On("button_play");   // a new player: the locker room first
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 500));
		EngineHost.RunFrames(10);
		Tap.On("button_next");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DialogOld>() != null, 500));   // the coach's intro
		Tap.On("button_confirm");
		var scene = Object.FindObjectOfType<GameSceneController>();
		foreach (var slap in new[] { false, false, true }) GameScenePartsTests.Shoot(scene, slap);   // any shot, a wrist shot, a slap shot
		Assert.IsType<HitTargetTutorialModule>(Object.FindObjectOfType<TutorialModule>());

		GameScenePartsTests.Shoot(scene, false);   // wide of the goal
		var target = Object.FindObjectOfType<TargetBehavior>();
		Assert.NotNull(target);
		Vector3 first = target.transform.position;
		var box = target.GetComponent<Collider>().bounds;   // at its top, on its outer side: over and past the goalie's pads
		GameScenePartsTests.Shoot(scene, false, new Vector3(box.center.x, box.max.y - 0.01f, box.center.z + (box.center.z < 0f ? -0.14f : 0.14f)));
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<TargetBehavior>() is var next && next != null && next.transform.position.z > first.z + 0.5f, 100));   // the second, on the right
		Assert.Empty(exceptions);
	}
}
