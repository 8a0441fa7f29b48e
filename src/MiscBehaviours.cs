/*
 * Holds two helpers: an animator state behaviour that flags the animator when its state is
 * entered, and a monitor that grants time-windowed play rewards. The monitor funnels every trigger
 * (startup, server-time, reward-list, save-reload and tutorial notifications, app resume, and its
 * own timer) into RescheduleReward. That routine awards each reward whose current period is still
 * unclaimed. It then queues one delayed call of itself for the earliest upcoming period start, and
 * pausing cancels that call. Reward-list and save changes first drop saved progress for IDs no
 * longer listed.
 */
using System;
using UnityEngine;

using Rebar.Util;

public class StopReentry : StateMachineBehaviour
{
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Sets the animator's alreadyEntered bool each time this state is entered; nothing in this
        // behaviour sets it back to false.
        animator.SetBool("alreadyEntered", true);
    }
}

// Monitor that rewards a play-in-time-windows reward at the waxing/waning of the new smash time window,
// and schedules a check to repeat the wax/wane at the end of next waxing period/drum beat
public class TimeWindowedRewardMonitor : MonoBehaviour
{
	public const string RewardAppliedNotification = "TimeWindowedRewardApplied";
	/// <summary>
	/// Handle from ThreadingUtil.RunLater for the pending self-call, or null when none is pending;
	/// CancelScheduledReward runs before each new RunLater, so at most one check is queued at a
	/// time.
	/// </summary>
	private object rescheduleCheckReceipt;
	
    private void DoInitialization()
    {
		Aragog.Instance.OnPause += HandlePause;
		Aragog.Instance.OnResume += HandleResume;
		NotificationCenter.DefaultCenter.AddObserver(TimeChanged, "CSServerTimeReceivedNotification");
		NotificationCenter.DefaultCenter.AddObserver(BelvarenChanged, "BelvarenLoaded");
		NotificationCenter.DefaultCenter.AddObserver(SaveDataChanged, "SaveManagerDataDidReload");
		NotificationCenter.DefaultCenter.AddObserver(TutorialPlayed, "PrefsTutorialPlayed");
		// Removes saved reward progress for IDs the current belvaren no longer lists, before any
		// award is checked.
		CleanupIDs();
		RescheduleReward();
    }
	
	private void TimeChanged(Notification note)
	{
		RescheduleReward();
	}

	private void TutorialPlayed(Notification note)
	{
		RescheduleReward();
	}

	private void BelvarenChanged(Notification note)
	{
		CleanupIDs();
		RescheduleReward();
	}

	private void SaveDataChanged(Notification note)
	{
		CleanupIDs();
		RescheduleReward();
	}

	private void HandlePause()
	{
		// Pausing drops the pending check; HandleResume recomputes from the current time rather
		// than continuing the old delay.
		CancelScheduledReward();
	}

	private void HandleResume()
	{
		RescheduleReward();
	}

	private void CancelScheduledReward()
	{
		if(rescheduleCheckReceipt != null)
		{
			ThreadingUtil.Instance.CancelRunLater(rescheduleCheckReceipt);
			rescheduleCheckReceipt = null;
		}
	}

	private void RescheduleReward()
	{
		// MaxValue means no upcoming period was found; it stays so when the tutorial is unplayed
		// or every reward reports -1, and then nothing is queued.
		DateTime nextPeriodStart = DateTime.MaxValue;
		SaveGame saveGame = TelratraSaveManager.Instance.CurrentSaveGame;
		if(saveGame.PreferencesData.PlayedTutorial)
		{
			var rewardData = saveGame.GameData.PlayRewards;
			var playRewards = Belvaren.Instance.PlayRewards;
			foreach(var playReward in playRewards)
			{
				int nextPeriod = playReward.NextPeriod;
				int currentPeriod = playReward.CurrentPeriod;
				// Only the current period is awarded: if the last awarded period is several
				// behind, the skipped ones are not granted, and an equal value means it was
				// already paid.
				if(rewardData.GetLastAwardedPeriod(playReward.ID) < currentPeriod)
				{
					playReward.ApplyAwardForPeriod(saveGame, currentPeriod);
					NotificationCenter.DefaultCenter.PostNotification(RewardAppliedNotification, this);
				}
				if(nextPeriod > -1)
				{
					DateTime start = playReward.GetPeriodStart(nextPeriod);
					if(start < nextPeriodStart)
					{
						nextPeriodStart = start;
					}
				}
			}
		}
		// Cancelled even when nothing new will be queued, so an earlier pending check cannot fire
		// alongside or after this evaluation.
		CancelScheduledReward();
		if(nextPeriodStart < DateTime.MaxValue)
		{
			var now = TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
			float secondsUntilNextPeriod = (float)(nextPeriodStart - now).TotalSeconds;
			if(secondsUntilNextPeriod < 0)
			{
				Debug.Log("Next reward time is " + nextPeriodStart + " but it's currently " + now + " which is " + -secondsUntilNextPeriod + " seconds before that!");
				// A start already in the past is retried after one second instead of using a
				// negative delay. Example: start 12:00:30 and now 12:00:00 gives 30 seconds; now
				// 12:01:00 gives -30, replaced by 1.
				secondsUntilNextPeriod = 1;
			}
			rescheduleCheckReceipt = ThreadingUtil.Instance.RunLater(RescheduleReward, secondsUntilNextPeriod);
		}
	}

	private void CleanupIDs()
	{
		// IDs still defined by the loaded reward list; duplicates collapse, and an empty list
		// hands RemoveIDsExcept an empty set.
		var notCleanedUpIDs = new System.Collections.Generic.HashSet<int>();
		var rewards = Belvaren.Instance.PlayRewards;
		foreach(var reward in rewards) // get the good ids
		{
			notCleanedUpIDs.Add(reward.ID);
		}
		TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayRewards.RemoveIDsExcept(notCleanedUpIDs);
		
	}
}
