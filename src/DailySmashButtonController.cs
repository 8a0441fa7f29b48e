/*
 * Drives the daily smash menu button. The button hides itself unless the tutorial has been played
 * and daily smash data exists; otherwise its animation and enabled state follow the saved daily
 * smash status. The state is refreshed when the object is enabled, whenever server time arrives,
 * and, while the button is disabled, by a timer that fires just after the next reset. The intro
 * animation plays once per reset time, tracked in a static field shared by all instances.
 */
using System;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class DailySmashButtonController : MonoBehaviour
{
    public MainMenuSceneController Controller;
    public NinePointButton Button;
    public Animator Animator;
    /// <summary>
    /// Static, so the intro is not replayed for the same reset time when the menu is reloaded
    /// within the same run.
    /// </summary>
    private static DateTime IntroPlayedForDate;

    /// <summary>
    /// Handle of the pending re-check, kept so it can be cancelled when a new one is scheduled or
    /// when the object is destroyed.
    /// </summary>
    private object updateSmashButtonReceipt;

    private void Start()
    {
        if(!Controller.SaveGame.PreferencesData.PlayedTutorial || Belvaren.Instance.DailySmash == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            NotificationCenter.DefaultCenter.AddObserver(TimeUpdated, "CSServerTimeReceivedNotification");
        }
    }

    private void OnEnable()
    {
        // Deferred with a zero delay; the this check skips the call if the component was destroyed
        // before it runs.
        ThreadingUtil.Instance.RunLater(() => {
            if (this)
            {
                ResetButtonState();
            }
        }, 0.0f);
    }

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);

        if(updateSmashButtonReceipt != null)
        {
            ThreadingUtil.Instance.CancelRunLater(updateSmashButtonReceipt);
        }
    }

    private void TimeUpdated(Notification note)
    {
        ResetButtonState();
    }

    private void ResetButtonState()
    {
        // Inactive buttons, including ones hidden in Start, are left alone.
        if (gameObject.activeInHierarchy)
        {
            var smashData = Controller.SaveGame.GameData.DailySmash;
            if (smashData.CanPlay)
            {
                // A new reset time means a new day's smash: the intro plays once, and the normal
                // animation plays after that.
                if (smashData.ResetTime != IntroPlayedForDate)
                {
                    IntroPlayedForDate = smashData.ResetTime;
                    Animator.Play("dailysmashbutton_in");
                }
                else
                {
                    Animator.Play("dailysmash_normal");
                }
                Button.Disabled = false;
            }
            else
            {
                Animator.Play("dailysmash_disabled");
                Button.Disabled = true;
                var now = TimeUtil.BestGuessCurrentDateTime;
                // Replaces any earlier timer and re-checks 0.1 seconds after the reset time; for
                // example, a reset 3600 seconds away schedules the call at 3600.1 seconds.
                ThreadingUtil.Instance.CancelRunLater(updateSmashButtonReceipt);
                updateSmashButtonReceipt = ThreadingUtil.Instance.RunLater(() =>
                { 
                    ResetButtonState();
                }, (float)((smashData.ResetTime - now).TotalSeconds) + 0.1f);
            }
        }
    }
}
