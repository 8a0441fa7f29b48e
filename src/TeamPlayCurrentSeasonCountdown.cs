/*
 * Shows how long is left until the current season starts or ends, and reschedules itself through
 * ThreadingUtil.RunLater so the text keeps updating. Before the start date it counts to the start.
 * Once past the end date plus TeamPlay's completion buffer, it shows an ending title. Otherwise it
 * counts to that padded end. Without server time, the value goes in EndDateBackup under an "END
 * DATE" title.
 */
using UnityEngine;
using Rebar.Util;
using Rebar;
using Rebar.Ui;
using Rebar.Sauron.TeamPlay;
using System;


public class TeamPlayCurrentSeasonCountdown : MonoBehaviour
{
    public TeamPlaySceneController Controller;
	public TextBox Countdown;
	public TextBox EndDateBackup;
	public TextBox Title;
	object UpdateDisplayRunReceipt;
	Tournament Tournament;
	// Use this for initialization
	void Start()
	{
		UpdateDisplay();
	}
	
	public void ConfigureForTournament(Tournament tournament)
	{
		Tournament = tournament;
		UpdateDisplay();
	}
	
	void UpdateDisplay()
	{
		DateTime now = TimeUtil.BestGuessCurrentDateTime;

		// Cancelling the pending refresh first keeps only one refresh chain alive, although Start
		// and ConfigureForTournament both call in.
		ThreadingUtil.Instance.CancelRunLater(UpdateDisplayRunReceipt);
		
		if(Tournament == null)
		{
			Title.Text = "NO CURRENT SEASON";
			Countdown.Text = "--:--:--";
			EndDateBackup.gameObject.SetActive(false);
		}
		else
		{
            DateTime paddedEndDate = Tournament.EndDate.AddSeconds(TeamPlay.TournamentCompletionBufferInSeconds);
			DateTime countingTo;
			if(Tournament.StartDate > now)
			{
				Title.Text = "UNTIL SEASON BEGINS";
				countingTo = Tournament.StartDate;
			}
            else if (paddedEndDate < now)
			{
				Title.Text = "SEASON ENDING...";
				countingTo = now;
			}
			else
			{
				Title.Text = "LEFT IN CURRENT SEASON";
				countingTo = paddedEndDate;
			}

            string countdown = StringFormatting.FormatCountdown((long)TimeUtil.ToSecondsSince1970(countingTo), true).ToUpper();

			EndDateBackup.gameObject.SetActive(!TimeUtil.HasServerTime);
			Countdown.gameObject.SetActive(TimeUtil.HasServerTime);

			if(!TimeUtil.HasServerTime)
			{
				EndDateBackup.Text = countdown;
				Title.Text = "END DATE";
			}
			else
			{
				Countdown.Text = countdown;
			}

			UpdateDisplayRunReceipt = ThreadingUtil.Instance.RunLater(() => {
				// Unity's destroyed-object check ends the chain once this component is gone.
				if(this)
				{
					UpdateDisplay();
				}
			}, 1);



		}
	}
}
