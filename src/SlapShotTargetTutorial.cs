/*
 * Requires a slap shot that hits a target. Just before appearing, it clears all plays and spawns
 * six large targets in a three-by-two layout as a single play. Any other shot respawns the layout
 * and shows the oops feedback. Success kills all plays and finishes.
 */
using UnityEngine;
using Rebar.Util;

public class SlapShotTargetTutorial : TutorialModule
{
	protected override void ModuleWillAppear()
	{
		base.ModuleWillAppear();
		SpawnTarget();
	}

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		if(shotType == ShotType.Slap && hitTarget)
		{
			((TargetSmashGame)Controller.Game).KillAllPlays();
			Done();
		}
		else
		{
			SpawnTarget();
			ShowOops();
		}
	}

	private void SpawnTarget()
	{
		TutorialGame game = (TutorialGame)Controller.Game;
		// Plays are cleared first so that a respawn replaces the current targets instead of adding
		// more.
		game.KillAllPlays();
		// All six targets share this one TargetType instance.
		TargetType t = new TargetType("Large", 2);
		Target[] targets = new Target[] {
			new Target(t, new TargetMovement(new Vector2(-1, 1))), 
			new Target(t, new TargetMovement(new Vector2(0, 1))), 
			new Target(t, new TargetMovement(new Vector2(1, 1))), 
			new Target(t, new TargetMovement(new Vector2(-1, 0))), 
			new Target(t, new TargetMovement(new Vector2(0, 0))), 
			new Target(t, new TargetMovement(new Vector2(1, 0)))
		};
		Play p = new Play(int.MaxValue, targets, false, false);
		game.ManuallySpawnPlay(new ActivePlay(p, false));
	}
}
