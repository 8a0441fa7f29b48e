/*
 * Displays one tournament in the home list: setting Tournament hides every panel, then shows the
 * title, time remaining, prize meter and one state panel (finishing, finished, joined, not joined,
 * or upcoming with or without a reminder). For timed states it schedules a single Invoke of
 * UpdateDisplay at the next expected change: the start date, the end date, or 50 seconds into
 * completion. It also redraws when the app resumes. The buttons load the prizes or standings scene
 * for this tournament, or toggle the saved reminder flag.
 */
using System;
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class TournamentHomeEntry : MonoBehaviour
{
	public TournamentHomeSceneController Controller;

	public Text TournamentTitle;
	public TournamentTimeRemainingDisplay TimeRemainingDisplayer;
	public TournamentHomeStandingsSummaryDisplayer NotJoined;
	public TournamentHomeStandingsSummaryDisplayer Joined;
	public GameObject Finishing;
	public TournamentHomeStandingsSummaryDisplayer Finished;
	public GameObject Upcoming;
	public GameObject UpcomingReminderScheduled;
	public TournamentPrizeMeter PrizeMeter;

	private TelratraTournament tournament;
	public TelratraTournament Tournament
	{
		get { return tournament; }
		set
		{
			tournament = value;
			UpdateDisplay();
		}
	}

	/// <summary>
	/// Every panel is reset first, so switching tournament or state leaves nothing visible from
	/// before; a null tournament leaves the entry blank.
	/// </summary>
	private void UpdateDisplay()
	{
		TournamentTitle.text = string.Empty;
		TimeRemainingDisplayer.gameObject.SetActive(false);
		NotJoined.gameObject.SetActive(false);
		Joined.gameObject.SetActive(false);
		Finishing.SetActive(false);
		Finished.gameObject.SetActive(false);
		PrizeMeter.gameObject.SetActive(false);
		Upcoming.SetActive(false);
		UpcomingReminderScheduled.SetActive(false);

		DateTime now = TimeUtil.BestGuessCurrentDateTime;

		if(tournament != null)
		{
			TimeRemainingDisplayer.gameObject.SetActive(true);
			TimeRemainingDisplayer.Tournament = tournament;

			TournamentTitle.text = tournament.ShortName;

			if(tournament.State == TournamentState.Completing)
			{
				Finishing.SetActive(true);
				AutoRefresh(now.AddSeconds(50));
			}
			else if(tournament.State == TournamentState.Completed)
			{
				Finished.gameObject.SetActive(true);
				Finished.Tournament = tournament;
			}
			else if(tournament.State == TournamentState.Active)
			{
				if(tournament.Registered)
				{
					Joined.gameObject.SetActive(true);
					Joined.Tournament = tournament;
				}
				else
				{
					NotJoined.gameObject.SetActive(true);
					NotJoined.Tournament = tournament;
				}

				AutoRefresh(tournament.EndDate);
			}
			else
			{
				// Any state other than completing, completed or active falls here as upcoming; the
				// panel shown depends on the reminder flag saved for this tournament ID.
				if(Controller.SaveGame.GameData.TeamPlay.GetWantsReminder(tournament.TournamentID))
				{
					UpcomingReminderScheduled.SetActive(true);
				}
				else
				{
					Upcoming.SetActive(true);
				}
				
				AutoRefresh(tournament.StartDate);
			}

			PrizeMeter.gameObject.SetActive(true);
			this.PrizeMeter.Level = tournament.PrizeLevel;
		}
	}

	private void AutoRefresh(DateTime when)
	{
		// Cancelling first keeps at most one pending refresh, even when the display is redrawn
		// several times.
		this.CancelInvoke("UpdateDisplay");
		this.Invoke("UpdateDisplay", (float)(when - TimeUtil.BestGuessCurrentDateTime).TotalSeconds);
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if(!pauseStatus)
		{
			this.UpdateDisplay();
		}
		
	}

	public void JoinTournament()
	{
		SceneLoadHelper.LoadWithBusyIndicator("TournamentPrizesScene", "TournamentPrizesSceneLoaded", Controller.SaveGame, TournamentPrizesSceneController.Settings(tournament));
	}

	public void ViewStandings()
	{
		SceneLoadHelper.LoadWithBusyIndicator("TournamentStandingsScene", "TournamentStandingsSceneLoaded", Controller.SaveGame,
		                                      TournamentStandingsSceneController.Settings(tournament, null));
	}

	public void RemindMe()
	{
		TeamPlayData data = Controller.SaveGame.GameData.TeamPlay;
		long id = Tournament.TournamentID;

		// Flips the stored flag, then redraws so the upcoming panel and the reminder-scheduled
		// panel swap.
		data.SetWantsReminder(id, !data.GetWantsReminder(id));
		UpdateDisplay();
	}
}
