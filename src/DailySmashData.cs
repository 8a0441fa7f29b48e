using System;
using System.Runtime.Serialization;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// Data corresponding to The Daily Smash game.
/// </summary>
[Serializable]
public class DailySmashData
{
	/// <summary>
	/// The maximum number of plays per day without being forced to pay.
	/// </summary>
	public const int MaxPlaysPerDay = 3;
	
	/// <summary>
	/// The number of completed days.
	/// </summary>
	public int CompletedDays;
	
	/// <summary>
	/// The time at which the daily smash resets.
	/// </summary>
	public DateTime ResetTime;

	/// <summary>
	/// The number of times the player has played the daily smash today.
	/// </summary>
	[OptionalField(VersionAdded = 2)]
	public int PlaysToday;
	
	/// <summary>
	/// Whether the player has paid for the next play.
	/// </summary>
	/// <remarks>
	/// Only a well-defined value when CurrentDate &lt;= ResetTime.
	/// </remarks>
	[OptionalField(VersionAdded = 2)]
	public bool PaidForNextPlay;
	
    /// <summary>
    /// Determines whether this object has all its fields equal to another object's.
    /// </summary>
    /// <param name="other">The other object to compare for equality.</param>
	public bool DiffersFrom(DailySmashData other)
	{
		return
			other.CompletedDays != CompletedDays ||
			other.ResetTime != ResetTime ||
			other.PlaysToday != PlaysToday ||
			other.PaidForNextPlay != PaidForNextPlay;
	}
	
	/// <summary>
	/// Determines whether this instance has any changes that differ from publish values.
	/// </summary>
	public bool HasNonTrivialData ()
	{
		return 
			CompletedDays > 0 ||
			PlaysToday > 0 ||
			PaidForNextPlay;
	}
	
	/// <summary>
	/// Collects the differences.
	/// </summary>
	/// <param name="originalDailySmash">the data with which the current data is being compared.</param>
	/// <param name="differences">the collection of differences to be added to.</param>
	/// <param name="prefix">the current data path prefix.</param>
	public void CollectDifferences(DailySmashData originalDailySmash, System.Collections.Generic.List<Difference> differences, string prefix)
	{
		Difference.AddNewIfDifferent (differences, prefix, "CompletedDays", originalDailySmash.CompletedDays, CompletedDays);

		Difference.AddNewIfDifferent (differences, prefix, "ResetTime", originalDailySmash.ResetTime, ResetTime);

		Difference.AddNewIfDifferent (differences, prefix, "PlaysToday", originalDailySmash.PlaysToday, PlaysToday);

		Difference.AddNewIfDifferent (differences, prefix, "PaidForNextPlay", originalDailySmash.PaidForNextPlay, PaidForNextPlay);
	}
	
#region Testing

	/// <summary>
	/// Validates the content of this object (used to test json file correctness).
	/// </summary>
	public bool Validate() {
		return true;
	}

#endregion

	/// <summary>
	/// Determines whether the player can play the daily smash without paying.
	/// </summary>
	public bool CanPlay {
		get {
			// A new day starts once the current time passes ResetTime, even with three plays used.
			return PlaysToday < MaxPlaysPerDay || TimeUtil.BestGuessCurrentDateTime > ResetTime;
		}
	}
	
	/// <summary>
	/// Determines whether the player must pay before playing the next Daily Smash.
	/// </summary>
	public bool MustPayBeforePlaying {
		get {
			// Past ResetTime no payment is needed; before it, only an unpaid next play requires
			// payment.
			return (TimeUtil.BestGuessCurrentDateTime <= ResetTime && !PaidForNextPlay);
		}
	}
	
	/// <summary>
	/// Gets how many days the player has missed in completing the daily smash.
	/// </summary>
	public int DaysMissed {
		get {
			// A player who never completed a day reports no missed days.
			if (CompletedDays == 0) {
				return 0;
			}

			// Time since one day after ResetTime; any positive amount is rounded up a whole day,
			// e.g. 30 hours becomes 2 days.
			TimeSpan missed = TimeUtil.BestGuessCurrentDateTime - ResetTime.AddDays (1d);
			if (missed.TotalMinutes > 0) {
				missed = missed.Add (new TimeSpan (1, 0, 0, 0));
			}
			
			return missed.Days;
		}
	}
	
	/// <summary>
	/// Sets the reset time to the next reset based on current date.
	/// </summary>
	public void UpdateResetTime ()
	{
		DateTime now = TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
		// Moves to the next local midnight, e.g. 15:00 becomes midnight tonight, then stores it as
		// UTC.
		now = now + new TimeSpan (24, 0, 0) - now.TimeOfDay;
		ResetTime = now.ToUniversalTime();
	}
}
