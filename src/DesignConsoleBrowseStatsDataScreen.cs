/*
 * Provides a debug console screen that edits the best score and longest streak in the save game's
 * stats and resets the two notification counter arrays.
 */
using UnityEngine;

public class DesignConsoleBrowseStatsDataScreen : DesignConsoleScreen
{
    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveGame">SaveGame Reference</param>
    public DesignConsoleBrowseStatsDataScreen(SaveGame saveGame) : base("Stats Data")
    {
        StatsData stats = saveGame.GameData.Stats;

        // The upper bound is at least 20000 but grows to the current best, so a best score of
        // 35000 gives a range of 0 to 35000.
        AddIntSlider(
            "Best Game Score", 0, Mathf.Max(20000, stats.BestGameScore),  stats.BestGameScore,
            (float f) => { stats.BestGameScore = (int)f; });
        AddIntSlider(
            "Longest Streak", 0, Mathf.Max(100, stats.LongestStreak), stats.LongestStreak,
            (float f) =>
            
            {
                stats.LongestStreak = (int)f;
            });
        
        AddButton(
            "Reset notification seen/opened counts",
            () =>
            {
                // Both counters are replaced with fresh two-element arrays of zeros.
                stats.NotificationSeenCount = new int[2];
                stats.NotificationOpenedCount = new int[2];
            });
    }

    #endregion
}
