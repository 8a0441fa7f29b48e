/*
 * Waits for a shot streak to reach StreakGoalZeroFire, which falls back to the game's on-fire
 * streak length when it is zero or less. Misses are counted in two ways: shots that score no goal,
 * and goals that miss the target. Once either count reaches its trigger, each later shot goes
 * through ShowProgress. ShowProgress shows the animated dialogs, updates the remaining-shots text
 * and gives up after ShotLimit calls. Reaching the streak or the limit saves the HasSeenKey flag
 * before finishing.
 */
using Rebar.Ui;

public class GameShotStreakTutorial : GameAnyShotTutorial
{
	public int StreakGoalZeroFire;

	public TextBox ShotsRemainingText;

	public TextBox ShotsGoalText;

	public int MissedShotsTrigger;
	public int MissedTargetsTrigger;

	public int ShotLimit;

	public string ShotsRemainingFormat;
	public string ShotsGoalFormat;

	private int missedShotsCount;
	private int missedTargetCount;
	private int shotCount;

	protected override void ModuleDidAppear()
	{
		base.ModuleDidAppear();
		TargetSmashGame game = (TargetSmashGame)Controller.Game;
		int currentStreak = game.CurrentStreakLength;
		// This is captured before the field is overwritten, so it records whether the goal was
		// defaulted on this appearance; later appearances see the resolved value and get false
		// here.
		bool streakGoalZeroFire = StreakGoalZeroFire <= 0;
		if(streakGoalZeroFire)
		{
			StreakGoalZeroFire = game.StreakLengthForPuckToStartOnFire;
		}
		if(ShotsGoalText != null)
		{
			ShotsGoalText.Text = string.Format(ShotsGoalFormat, StreakGoalZeroFire);
		}
		// The step finishes at once if the streak already meets the goal, or, when the goal was
		// defaulted, if the puck is already on fire.
		if(currentStreak >= StreakGoalZeroFire || (streakGoalZeroFire && game.IsPuckOnFire))
		{
			Done();
		}
		else if(missedShotsCount >= MissedShotsTrigger || missedTargetCount >= MissedTargetsTrigger)
		{
			// Miss counts persist between appearances, so a trigger reached earlier brings the
			// dialogs straight back; this ShowProgress call also counts toward ShotLimit.
			SetAnimatedDialogsActivate(true);
			ShowProgress(currentStreak);
		}
		else
		{
			SetAnimatedDialogsActivate(false);
		}
	}

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		// The shot type is ignored; only the streak reported with the shot is compared with the
		// goal.
		if(streak >= StreakGoalZeroFire)
		{
            Controller.Game.SaveGame.Prefs.SetHasSeenTutorial(HasSeenKey, true);
			Done();
		}
		else
		{
			// A shot with no goal counts as a missed shot, and a goal that hits no target counts
			// as a missed target, so one shot adds to at most one counter.
			if(!goalMade)
			{
				++missedShotsCount;
			}
			if(goalMade && !hitTarget)
			{
				++missedTargetCount;
			}
			if(missedShotsCount >= MissedShotsTrigger || missedTargetCount >= MissedTargetsTrigger)
			{
				ShowProgress(streak);
			}
		}
	}
	
	private void ShowProgress(int streak)
	{
		// The pre-incremented count is compared with ==, so ShotLimit 3 finishes on the third
		// progress call; a ShotLimit of zero or less never matches.
		if(++shotCount == ShotLimit)
		{
			Controller.Game.SaveGame.Prefs.SetHasSeenTutorial(HasSeenKey, true);
			Done();
		}
		else
		{
			// The dialogs animate in only when this call actually switched at least one of them
			// on, so dialogs that are already showing are not re-animated.
			if(SetAnimatedDialogsActivate(true))
			{
				AnimateDialogsIn();
			}

			if(ShotsRemainingText != null)
			{
				// Shows how much streak is left; for example, a goal of 5 and a streak of 2
				// formats the number 3.
				ShotsRemainingText.Text = string.Format(ShotsRemainingFormat, StreakGoalZeroFire-streak);
			}
		}
	}
	
	/// <summary>
	/// Only objects whose state differs are toggled; the result is true only when at least one
	/// object changed and active is true, so a call with false always returns false.
	/// </summary>
	private bool SetAnimatedDialogsActivate(bool active)
	{
		bool didActivate = false;
		foreach(var animatedObject in AnimatedObjects)
		{
			if(animatedObject.activeSelf != active)
			{
				animatedObject.SetActive(active);
				didActivate = active;
			}
		}
		return didActivate;
	}
}
