using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using UnityEngine;

/// <summary>Data for the game's achievements.</summary>
[Serializable]
public class AchievementsData
{
	// 25 is the lowest number that supports the Achievement `Play25otherwise`
	private const int MaxLastGameStartTimesKept = 25;

	/// <summary>The start times for the last few games the player has played.</summary>
	/// <remarks>
	/// Initialized by constructor; used by Belvaren to compute whether the player has
	/// played a few games in the last few seconds.
	/// </remarks>
	private List<DateTime> LastGameStartTimes;
	
	/// <summary>
	/// The flags indicating which achievements have been unlocked.
	/// </summary>
	private ulong Unlocked;

	
	/// <summary>
	/// The number of consecutive games end in a period with a shot on goal by the player.
	/// </summary>
	public int FiredPeriodStreak;
	
	/// <summary>
	/// The number of times the player checked a defender in a game.
	/// </summary>
	public int CheckedDefensemen;

	/// <summary>
	/// The number of times the player scored five goals in a game.
	/// </summary>
	public int FiveHolesScored;

	public AchievementsData ()
	{
		LastGameStartTimes = new List<DateTime> ();
	}

	/// <summary>
	/// Determines whether any field differs from another object's.
	/// </summary>
	/// <param name="other">The other object to compare for equality.</param>
	public bool DiffersFrom (AchievementsData other)
	{
		return
			Unlocked != other.Unlocked ||
			FiredPeriodStreak != other.FiredPeriodStreak ||
			!LastGameStartTimes.SequenceEqual (other.LastGameStartTimes) ||
			CheckedDefensemen != other.CheckedDefensemen ||
			FiveHolesScored != other.FiveHolesScored;
	}

	/// <summary>
	/// Determines whether this instance has any changes that differ from publish values.
	/// </summary>
	public bool HasNonTrivialData ()
	{
		return 
			Unlocked != 0 ||
			LastGameStartTimes.Count > 0 ||
			FiredPeriodStreak > 0 ||
			CheckedDefensemen > 0 ||
			FiveHolesScored > 0;
	}
	
	/// <summary>
	/// Allow this object to be accessed like an array, with bracket syntax.
	/// </summary>
	/// <returns>true if the achievement is unlocked</returns>
	/// <param name="index">The index of the achievement to set or query.</param>
	public bool this[int index] {
		get {
			// An out-of-range read logs and reports the achievement as locked.
			if (index > 63 || index < 0) {
				Debug.Log("Achievements with index greater than 63 or less than 0 are not supported. "+
				          "Index was " + index);
				return false;
			}
			// Each achievement is one bit of a 64-bit mask, so only indexes 0 to 63 fit.
			return ((Unlocked & (1UL << index)) != 0);
		}
		
		set {
			// An out-of-range write is logged and ignored.
			if (index > 63 || index < 0) {
				Debug.Log("Achievements with index greater than 63 or less than 0 are not supported. "+
				          "Index was " + index);
			} else {
				ulong mask = 1UL << index;
				if (value) {
					Unlocked |= mask;
				} else {
					Unlocked &= ~mask;
				}
			}
		}
	}

	/// <summary>
	/// Enumerates all the unlocked achievements.
	/// </summary>
	public IEnumerable<int> UnlockedAchievements {
		get {
			ulong unlocked = Unlocked;
			int idx = 0;
			// Stops after the highest set bit, yielding indexes in ascending order.
			while (unlocked != 0) {
				if ((unlocked & 1) == 1) {
					yield return idx;
				}
				unlocked >>= 1;
				++idx;
			}
		}
	}

	/// <summary>
	/// Returns the last N times the player has started a game.
	/// </summary>
	/// <returns>The time that has passed since the start of the nth game.</returns>
	/// <param name="n">The number of games ago the game was started.</param>
	/// <param name="now">The current time in UTC.</param>
	public System.TimeSpan TimeSinceStartOfNthGameAgo(int n, System.DateTime now) {
		// The list is oldest first, so n=1 is the most recent start; n beyond the stored count
		// yields TimeSpan.MaxValue.
		if(LastGameStartTimes.Count >= n) {
			System.DateTime start = LastGameStartTimes[LastGameStartTimes.Count - n];
			return now - start;
		} else {
			return TimeSpan.MaxValue;
		}
	}

	/// <summary>
	/// Adds a new game start time.
	/// </summary>
	/// <param name="start">The start time for the new game.</param>
	public void AddGameStart(DateTime start)
	{
		LastGameStartTimes.Add(start);
		// Drops the oldest entries so at most 25 start times remain.
		if(LastGameStartTimes.Count > MaxLastGameStartTimesKept) {
			LastGameStartTimes.RemoveRange(0, LastGameStartTimes.Count - MaxLastGameStartTimesKept);
		}
	}

	/// <summary>
	/// Removes the last inserted game start time.
	/// </summary>
	public void RemoveLastGameStart() {
		if (LastGameStartTimes.Count > 0) {
			LastGameStartTimes.RemoveAt(LastGameStartTimes.Count - 1);
		}
	}

	public void CollectDifferences(AchievementsData originalAchievements, List<Difference> differences, string prefix)
	{
		Difference.AddForEachListItemDifferent<DateTime>(
			differences, 
			prefix, "LastGameStartTimes", 
			originalAchievements.LastGameStartTimes, 
			LastGameStartTimes);
		
		Difference.AddNewIfDifferent(differences, prefix, "Unlocked", originalAchievements.Unlocked, Unlocked);

		Difference.AddNewIfDifferent(differences, prefix, "FiredPeriodStreak", originalAchievements.FiredPeriodStreak, FiredPeriodStreak);

		Difference.AddNewIfDifferent(differences, prefix, "CheckedDefensemen", originalAchievements.CheckedDefensemen, CheckedDefensemen);

		Difference.AddNewIfDifferent(differences, prefix, "FiveHolesScored", originalAchievements.FiveHolesScored, FiveHolesScored);
	}

	/// <summary>
	/// Produces a descriptive string of the AchievementsData.
	/// </summary>
	/// <returns>A string representing the achievements data.</returns>
	public override string ToString()
	{
		// Omits the unlocked flags and start times.
		return string.Format ("[AchievementsData: FiredPeriodStreak={0}, CheckedDefensemen={1}, FiveHolesScored={2}]", FiredPeriodStreak, CheckedDefensemen, FiveHolesScored);
	}
	
#region Testing

	/// <summary>
	/// Validates the content of this object (used to test json file correctness).
	/// </summary>
	public bool Validate() {
		return LastGameStartTimes != null;
	}

#endregion
}
