/*
 * Describes a timed reward window, or a series of repeating windows, between a start and end date
 * given in local time. CurrentPeriod and NextPeriod divide the hours since StartDate by Period.
 * ApplyAwardForPeriod grants every prize and records the awarded period in the save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class PlayReward {
	List<PlayRewardPrize> prizes;
	float StartOffset;
	float Duration; // in hours
	float Period; // in hours
	
	public int ID { get; private set; }
	public DateTime StartDate { get; private set; }
	public DateTime EndDate { get; private set; }
	
	public Dictionary<string, object> DialogConfiguration;
	
	public PlayReward(Dictionary<string, object> dict, Belvaren belvaren) {
		ID = dict.Get<int>("id");
		StartDate = ParseDate(dict.Get<string>("startDate", string.Empty));
		// One day is added, so the end date's whole day is included; for example, "2015/3/2" ends
		// at 2015/3/3 00:00.
		EndDate = ParseDate(dict.Get<string>("endDate", string.Empty)).AddDays(1);

		var repeatDict = dict.Get<Dictionary<string, object>>("repeat", null);
		StartOffset = repeatDict.Get<float>("startOffset", 0);
		// By default, a window lasts from the start through the end date, minus the start offset.
		Duration = repeatDict.Get<float>("duration", (float)(EndDate - StartDate).TotalHours - StartOffset);
		Period = Mathf.Max(repeatDict.Get<float>("period", 0), Duration); // defaults to non-repeating event equal to duration
		prizes = new List<PlayRewardPrize>();
		foreach(var prizeDictObj in dict.GetList<string>("rewards", '\0')) {
			var prizeDict	= prizeDictObj as Dictionary<string, object>;
			if(prizeDict != null) prizes.Add(new PlayRewardPrize(prizeDict, belvaren));
		}
		DialogConfiguration	= dict.Get<Dictionary<string, object>>("dialog", null);
	}
	
	public int CurrentPeriod {
		get {
			// StartDate and EndDate are local-kind values, and DateTime comparison ignores Kind,
			// so the current time is converted to local first.
			var date	= TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
			if(date > EndDate || date < StartDate) return -1;
			var period	= (int)((date-StartDate).TotalHours / Period);
			var start	= GetPeriodStart(period);
			// For example, with Period 24 and Duration 2 starting 3/1: at 3/2 01:00 the slot is 1
			// and 1 < 2 hours, so 1 is returned. At 3/2 05:00, 5 is not less than 2, so the result
			// is -1.
			if((date - start).TotalHours < Duration) return period;
			return -1;
		}
	}
	
	public int NextPeriod {
		get {
			var date	= TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
			// NextPeriod is always the one after the current slot, whether or not the current one
			// is active; before the start it is the first.
			var period	= date < StartDate ? 0 : 1 + (int)((date-StartDate).TotalHours / Period);
			var start	= GetPeriodStart(period);
			// Returns -1 once the following slot would start at or after EndDate.
			if(start >= EndDate) return -1;
			return period;
		}
	}
	
	/// <summary>
	/// Slot starts are evenly spaced Period hours after StartDate.
	/// </summary>
	public DateTime GetPeriodStart(int period) { return StartDate + TimeSpan.FromHours(period * Period); }
	
	public void ApplyAwardForPeriod(SaveGame game, int period) {
		foreach(var p in prizes) p.Award(game);
		// The period number and a cleared notified flag are written to the save after the prizes
		// are awarded.
		game.GameData.PlayRewards.SetLastAwardedPeriod(ID, period);
		game.GameData.PlayRewards.SetNotified(ID, false);
	}
	
	public PlayRewardPrize Prize {
		get {
			// Only the first prize is exposed here, even though every prize is awarded.
			if(prizes.Count > 0) return prizes[0];
			return null;
		}
	}
	
	DateTime ParseDate(string str) {
		var parts = str.Split('/');
		// Missing or unparseable parts fall back to 2015, January and day 1.
		int year = 2015;
		int month = 1;
		int day = 1;
		// TryParse writes 0 on failure, so each default is restored explicitly. An empty string
		// gives year 2015. An out-of-range value, such as month 13, makes the DateTime constructor
		// throw.
		if (parts.Length > 0 && !int.TryParse(parts[0], out year)) year = 2015;
		if (parts.Length > 1 && !int.TryParse(parts[1], out month)) month = 1;
		if (parts.Length > 2 && !int.TryParse(parts[2], out day)) day = 1;
		return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Local);
	}
}
