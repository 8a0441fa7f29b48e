using Rebar.Util;
using UnityEngine;
using Xunit;

/// <summary>A target broken after its shot was judged, driven from the start.</summary>
public class TargetBrokenAfterJudgedShotTests : EngineTest
{
	/// <summary>
	/// A goal whose puck goes on into the net and breaks the target there, after the goal was judged: the break takes the
	/// target off its play but counts for no shot, neither the goal nor the next one.
	/// </summary>
	[Fact]
	public void ATargetBrokenAfterItsShotWasJudgedCountsForNoLaterShot()
	{
		var config = GameRun.Config();
		// a row of targets across the net, at the height of the player's goal and just before the net's back
		var row = new[] { -0.8, -0.4, 0, 0.4, 0.8 };
		((Dictionary<string, object>)config["targets"])["movements"] = row.Select(x => (object)GameRun.D(("type", "Fixed"), ("center", x + ",0.41,-0.88"), ("size", "0,0,0"))).ToList();
		config["plays"] = GameRun.L(GameRun.D(("duration", 1), ("movementIDs", GameRun.L(0, 1, 2, 3, 4)), ("targetIDs", GameRun.L(0, 0, 0, 0, 0))));
		var save = GameRun.Start(config);
		var game = new SeasonGame(save);
		var scene = GameRun.OpenScene(save, game);
		game.StartPeriod();
		GameRun.InReach(scene);
		bool scored = false;
		TargetInstance brokenAfter = null;
		NotificationCenter.DefaultCenter.AddObserver(n => scored = true, GameEvents.GoalScoredNotification);
		NotificationCenter.DefaultCenter.AddObserver(n => brokenAfter = scored ? (TargetInstance)n.UserInfo[GameEvents.TargetKey] : null, GameEvents.TargetHitNotification);
		int multiplier = game.CurrentMultiplier;
		GameRun.Shot(scene, true);
		Assert.NotNull(brokenAfter);
		Assert.DoesNotContain(brokenAfter, game.AllPlays.SelectMany(p => p.Targets));
		Assert.Equal(multiplier, game.CurrentPeriodScore);   // the goal alone

		GameRun.InReach(scene);
		int score = game.CurrentPeriodScore;
		multiplier = game.CurrentMultiplier;
		GameRun.Shot(scene, true);
		Assert.Equal(0, game.GetTargetsBroken(0, 0, false));
		Assert.Equal(score + multiplier, game.CurrentPeriodScore);   // the next goal alone
		Assert.Empty(exceptions);
	}
}
