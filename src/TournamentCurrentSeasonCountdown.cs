/*
 * Shows a countdown that updates every second, with a title, for the standings controller's
 * current tournament. It configures itself on Start and again each time the controller posts
 * "TournamentChanged". UpdateDisplay schedules itself to run again one second later. It cancels
 * any pending run first, so only one chain of updates is active.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TournamentCurrentSeasonCountdown : MonoBehaviour
{
    public TournamentStandingsSceneController Controller;
    public Text Countdown;
    public Text Title;
    private object UpdateDisplayRunReceipt;
    private Tournament Tournament;

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void Start()
    {
        this.ConfigureForTournament(this.Controller.Tournament);
        NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(this.TournamentChanged), "TournamentChanged", this.Controller, false);
    }

    private void TournamentChanged(Notification note)
    {
        this.ConfigureForTournament(this.Controller.Tournament);
    }

    private void ConfigureForTournament(Tournament tournament)
    {
        this.Tournament = tournament;
        this.UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        DateTime now = TimeUtil.BestGuessCurrentDateTime;
        // Cancelling first means repeated ConfigureForTournament calls replace the pending update
        // instead of starting a second chain. With no tournament, nothing is scheduled again and
        // the text stays fixed.
        ThreadingUtil.Instance.CancelRunLater(this.UpdateDisplayRunReceipt);
        if (this.Tournament == null)
        {
            this.Title.text = "NO TOURNAMENT";
            this.Countdown.text = "--:--:--";
        }
        else
        {
            DateTime to;
            // The target is the end date plus the completion buffer. For example, with a 60 second
            // buffer, a tournament ending at 12:00:00 counts down to 12:01:00.
            DateTime paddedEndDate = this.Tournament.EndDate.AddSeconds(TeamPlay.TournamentCompletionBufferInSeconds);
            if (this.Tournament.StartDate > now)
            {
                this.Title.text = "UNTIL TOURNAMENT BEGINS";
                to = this.Tournament.StartDate;
            }
            else if (paddedEndDate < now)
            {
                this.Title.text = (this.Tournament.State == TournamentState.Completed) ? "TOURNAMENT ENDED" : "TOURNAMENT ENDING...";
                // Past the padded end, the target is set to the current moment rather than a
                // future time.
                to = now;
            }
            else
            {
                this.Title.text = "LEFT IN TOURNAMENT";
                to = paddedEndDate;
            }
            string countdown = StringFormatting.FormatCountdown((long) TimeUtil.ToSecondsSince1970(to), true, null).ToUpper();
            // Without server time, the title becomes "END DATE" whichever branch above set it.
            if (!TimeUtil.HasServerTime)
            {
                this.Countdown.text = countdown;
                this.Title.text = "END DATE";
            }
            else
            {
                this.Countdown.text = countdown;
            }
            this.UpdateDisplayRunReceipt = ThreadingUtil.Instance.RunLater(() => {
                // Unity's overloaded bool check stops the queued callback from touching a
                // destroyed component, and so ends the chain.
                if (this)
                {
                    this.UpdateDisplay();
                }
            }, 1f);
        }
    }
}
