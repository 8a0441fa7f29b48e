/*
 * Shows whether a tournament has not started, is running or has ended. A running tournament gets a
 * countdown text and a fill bar for the share of time left. Assigning Tournament redraws the panel
 * at once. It restarts a once-a-second repeating refresh, which cancels itself when the tournament
 * ends or when no tournament is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Util;

public class TournamentTimeRemainingDisplay : MonoBehaviour
{

	public GameObject TimeRemainingUI;
	public GameObject TimeUpUI;
	public GameObject NotYetStartedUI;

	public Text TimeRemainingText;
	public Text TimeRemainingUntilStartText;

	public Image TimeRemainingFillMask;

	private TelratraTournament tournament;

	public TelratraTournament Tournament
	{
		get
		{
			return tournament;
		}
		set
		{
			// Setting the value redraws at once and restarts the refresh schedule.
			tournament = value;
			UpdateDisplay();
		}
	}

	private void UpdateDisplay()
	{
		// The old repeating invoke is cancelled first so that reassigning the tournament never
		// leaves two refreshes running.
		CancelInvoke("UpdateTimeRemaining");
		if (UpdateTimeRemainingDisplay())
		{
			InvokeRepeating("UpdateTimeRemaining", 1, 1);
		}
	}

	private void UpdateTimeRemaining()
	{
		if (!UpdateTimeRemainingDisplay())
		{
			CancelInvoke("UpdateTimeRemaining");
		}
	}

	/// <summary>
	/// Returns true while the display still changes over time, which is before the start or during
	/// play. Returns false once the tournament has ended or when none is set. All three panels are
	/// hidden first so that at most one is shown.
	/// </summary>
	private bool UpdateTimeRemainingDisplay()
	{
		TimeRemainingUI.SetActive(false);
		TimeUpUI.SetActive(false);
		NotYetStartedUI.SetActive(false);

		if (tournament != null)
		{
			bool hasServerTime = TimeUtil.HasServerTime;
			System.DateTime now = TimeUtil.BestGuessCurrentDateTime;

			System.DateTime tourneyStart = tournament.StartDate;
			System.DateTime tourneyEnd = tournament.EndDate;

			if (tourneyStart > now)
			{
				NotYetStartedUI.SetActive(true);
				string formattedStart = StringFormatting.FormatCountdown((long) tourneyStart.ToSecondsSince1970(),
					includeSeconds: true, zeroValueText: null).ToUpper();
				// The prefix depends on whether server time is known: "STARTS IN" when it is,
				// "STARTS ON" when it is not.
				if (hasServerTime)
				{
					TimeRemainingUntilStartText.text = "STARTS IN: " + formattedStart;
				} else
				{
					TimeRemainingUntilStartText.text = "STARTS ON: " + formattedStart;
				}
				return true;
			} else if (now < tourneyEnd)
			{
				TimeRemainingUI.SetActive(true);
				double tournamentDurationSeconds = (tourneyEnd - tourneyStart).TotalSeconds;
				double remainingSeconds = (tourneyEnd - now).TotalSeconds;

				// The fill is the fraction of time still remaining. A 168-hour tournament with 42
				// hours left gives 42 / 168 = 0.25.
				TimeRemainingFillMask.fillAmount = (float) (remainingSeconds / tournamentDurationSeconds);

				string formattedEnd = StringFormatting.FormatCountdown((long) tourneyEnd.ToSecondsSince1970(),
					includeSeconds: true, zeroValueText: null).ToUpper();
				if (hasServerTime)
				{
					TimeRemainingText.text = "TIME REMAINING: " + formattedEnd;
				} else
				{
					TimeRemainingText.text = "END DATE: " + formattedEnd;
				}
				return true;
			} else
			{
				TimeUpUI.SetActive(true);
				return false;
			}
		} else
		{
			return false;
		}
	}
}
