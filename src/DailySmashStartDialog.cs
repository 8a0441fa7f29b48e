/*
 * Start dialog for the daily smash. SetupForGame must run first: it stores the game, lights the
 * day and smashes-left indicators, and picks one of three states from missed days, today's play
 * count and whether the next play is paid. MakeChangesForState shows the panel for that state, and
 * the video callbacks move the dialog to a new state once the player watches or declines.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

public class DailySmashStartDialog : DialogOld
{
	private enum DialogState
	{
		MissedDay, FirstWatchOfDay, AdditionalWatch
	}
	
	public IndicatorSprite[] Indicators;
	public TextBox DayText;
	public IndicatorSprite[] SmashesLeftIndicators;
	
	public GameObject AdditionalAttempt;
	public GameObject NoNeedToWatchVideo;
	public GameObject MissedDay;
	public GameObject SmashesLeftContainer;
	
	private IceBlockSmashGame DailySmashGame;
	
	public void SetupForGame(IceBlockSmashGame dailySmashGame)
	{
		DailySmashGame = dailySmashGame;
		
		SetDay(dailySmashGame.Day);
		
		DailySmashData data = dailySmashGame.SaveGame.GameData.DailySmash;
		int playsToday = data.PlaysToday;
		// A reset time already in the past means a new day has started, so today's stored play
		// count no longer applies.
		if(data.ResetTime < TimeUtil.BestGuessCurrentDateTime)
		{
			playsToday = 0;
		}
		// Clamped at zero, e.g. a limit of 3 with 1 play lights 2 indicators, and more plays than
		// the limit lights none.
		SetSmashesRemaining(Mathf.Max(DailySmashData.MaxPlaysPerDay - playsToday, 0));
		
		DialogState state;
		// Missed days take priority over every other state.
		if(DailySmashGame.MissedDays > 0)
		{
			state = DialogState.MissedDay;
		}
		else
		{
			// No further video is needed when nothing has been played today or the next play is
			// already paid for.
			bool needsAnotherWatch = !data.PaidForNextPlay && playsToday != 0;
			state = needsAnotherWatch ? DialogState.AdditionalWatch : DialogState.FirstWatchOfDay;
		}
		
		MakeChangesForState(state);
	}
	
	private void MakeChangesForState(DialogState state)
	{
		AdditionalAttempt.SetActive(state == DialogState.AdditionalWatch);
		NoNeedToWatchVideo.SetActive(state == DialogState.FirstWatchOfDay);
		MissedDay.SetActive(state == DialogState.MissedDay);
		SmashesLeftContainer.SetActive(state != DialogState.MissedDay);
		
		if(state == DialogState.AdditionalWatch || state == DialogState.MissedDay)
		{
			// The two states that offer a video preload it ahead of time.
			IceBlockSmashGameSceneAdditions.PreloadVideo();
		}
	}
	
	public void SetDay(int day)
	{
		// The day wraps over the indicator count, e.g. with 7 indicators day 9 gives max 2 and
		// lights the first three. Day 0 lights the first one and the text shows "1".
		int max = day % Indicators.Length;
		for(int i = 0; i <= max; ++i)
		{
			Indicators[i].SetState((int)IndicatorSprite.IndicatorState.On);
		}
		for(int i = max + 1; i < Indicators.Length; ++i)
		{
			Indicators[i].SetState((int)IndicatorSprite.IndicatorState.Off);
		}
		
		DayText.Text = (day + 1).ToString();
	}
	
	private void SetSmashesRemaining(int remaining)
	{
		// remaining must not exceed the indicator count, since the first loop indexes without a
		// bound check.
		for(int i = 0; i < remaining; ++i)
		{
			SmashesLeftIndicators[i].SetState((int)IndicatorSprite.IndicatorState.On);
		}
		for(int i = remaining; i < SmashesLeftIndicators.Length; ++i)
		{
			SmashesLeftIndicators[i].SetState((int)IndicatorSprite.IndicatorState.Off);
		}
	}
	
	public void WatchVideoForKeepingStreak()
	{
		IceBlockSmashGameSceneAdditions.WatchVideoToResumeStreak(
			DailySmashGame, delegate(bool success) {
				// The callback can arrive after the dialog is destroyed; the Unity object check
				// skips the update then.
				if(this)
				{
					MakeChangesForState(success ? DialogState.FirstWatchOfDay : DialogState.MissedDay);
				}
			});
	}
	
	public void WatchVideoForDailySmash()
	{
		IceBlockSmashGameSceneAdditions.PromptToPayToPlayAgain(
			DailySmashGame, delegate(bool paid) {
				if(this)
				{
					// Declining to pay leaves the dialog asking for another watch.
					MakeChangesForState(paid ? DialogState.FirstWatchOfDay : DialogState.AdditionalWatch);
				}
			});
	}
	
	public void ResetStreak()
	{
		// Giving up the streak restarts the count at one completed day and recomputes the reset
		// time before closing.
		DailySmashGame.SaveGame.GameData.DailySmash.CompletedDays = 1;
		DailySmashGame.SaveGame.GameData.DailySmash.UpdateResetTime();
		Cancel();
	}
}
