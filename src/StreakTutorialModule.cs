/*
 * Teaches streaks. On appearing it re-enables normal shot-over handling, shows the streak info
 * panel, allows the X1 to X3 shot locations and shows progress for the current streak. After each
 * shot, a streak equal to StreakGoal finishes the step. Otherwise a missed goal shows the oops
 * feedback, and the remaining-count texts and per-streak dialog are updated. previousDialog tracks
 * the one dialog shown from PerShotDialogs, so only that dialog is toggled.
 */
using UnityEngine;
using Rebar.Ui;

public class StreakTutorialModule : TutorialModule
{
	private const string streakRemainingFormat = "({0} remaining)";
	
	public TextBox[] StreakRemaining;
	public int StreakGoal;

	public GameObject[] PerShotDialogs;
	private GameObject previousDialog;

	protected override void ModuleDidAppear()
	{
		((TutorialGame)Controller.Game).ManualShotOverHandling = false;
		
		GameObject streakInfo = Controller.GetAdditions<TargetSmashGameSceneAdditions>().StreakInfo.gameObject;
		if(!streakInfo.activeSelf)
		{
			streakInfo.SetActive(true);
		}

		((TutorialGame)Controller.Game).PermitableShotLocationTypes = new ShotLocationType[] {
			ShotLocationType.X1,
			ShotLocationType.X2,
			ShotLocationType.X3,
		};
		ShowProgress(((TargetSmashGame)Controller.Game).CurrentStreakLength);
    }

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		Controller.GetAdditions<TargetSmashGameSceneAdditions>().StreakInfo.gameObject.SetActive(true);
		// The test is equality, so only a reported streak of exactly StreakGoal finishes the step.
		if(streak == StreakGoal)
		{
			Done();
		}
		else
		{
			if(!goalMade)
			{
				ShowOops();
			}
			ShowProgress(streak);
		}
	}

	void ShowProgress(int streak)
	{
		foreach(var r in StreakRemaining)
		{
			// For example, a goal of 5 and a streak of 2 gives "(3 remaining)".
			r.Text = string.Format(streakRemainingFormat, StreakGoal-streak);
		}
		// A streak at or past the end of PerShotDialogs hides the last dialog and shows none.
		if(streak >= PerShotDialogs.Length)
		{
			if(previousDialog != null)
			{
				previousDialog.SetActive(false);
				previousDialog = null;
			}
		}
		else
		{
			GameObject currentDialog = PerShotDialogs[streak];
			// If the streak maps to the same dialog, nothing is toggled; a null entry hides the
			// previous dialog and shows nothing.
			if(previousDialog != currentDialog)
			{
				if(previousDialog != null)
				{
					previousDialog.SetActive(false);
				}
				if(currentDialog != null)
				{
					currentDialog.SetActive(true);
				}
				previousDialog = currentDialog;
			}
		}
	}
}
