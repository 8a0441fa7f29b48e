/*
 * Skips itself when it appears if the saved preference for HasSeenKey is already set; otherwise
 * the first completed shot saves that flag and finishes the step.
 */
using UnityEngine;
public class GameAnyShotTutorial : TutorialModule
{
	public string HasSeenKey;

	protected override void ModuleDidAppear()
	{
		if(Controller.Game.SaveGame.Prefs.GetHasSeenTutorial(HasSeenKey))
		{
			Done();
		}
	}

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		Controller.Game.SaveGame.Prefs.SetHasSeenTutorial(HasSeenKey, true);
		Done();
	}
}
