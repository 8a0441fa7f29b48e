/*
 * Returns control to normal practice play and finishes after shotGoal shots. On appearing it
 * re-enables normal shot-over handling. When TutorialAdditions is present, it also slides the
 * scoreboard back to its original position, turns automatic target spawning back on and starts
 * practice. It then marks the tutorial as played and awards the completion payout.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar.Util;
using GameMode = TargetSmashGameController.GameMode;

public class PracticeTutorialModule : TutorialModule
{
	public int shotGoal;
	private int shotCount;

	protected override void ModuleDidAppear()
	{
		((TutorialGame)Controller.Game).ManualShotOverHandling = false;

		// Everything except the shot-over flag depends on TutorialAdditions; without it, no
		// practice starts and no payout is given.
		if(TutorialAdditions!=null)
		{
			actionRunner.AddAction(new MoveAction(Controller.GetAdditions<TargetSmashGameSceneAdditions>().ScoreBoardTransform,
			                                      0.16f, TutorialAdditions.ScoreBoardOriginalPosition, false), true);
			TutorialGame game = (TutorialGame)Controller.Game;
			game.ManualTargetSpawning = false;
			game.BeginPracticing();
			Controller.SaveGame.Prefs.PlayedTutorial = true;
			Controller.SaveGame.Currency.AwardStandardPayout("TutorialCompleted");
		}
	}

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		// The count is pre-incremented, so a shotGoal of 0 or 1 finishes on the first shot.
		if(++shotCount >= shotGoal)
		{
			Done();
		}
	}
}
