/*
 * Counts completed shots and, once the count reaches ShotCountGoal, saves the HasSeenKey flag and
 * finishes; it keeps the inherited skip on appearing.
 */
using UnityEngine;
public class GameShotCountTutorial : GameAnyShotTutorial
{
	private int currentShotCount;
	public int ShotCountGoal;

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		currentShotCount++;
		if(currentShotCount >= ShotCountGoal)
		{
			Controller.Game.SaveGame.Prefs.SetHasSeenTutorial(HasSeenKey, true);
			Done();
		}
	}
}
