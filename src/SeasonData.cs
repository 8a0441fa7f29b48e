/*
 * Holds one season's progress: a score slot per regular-season game, a loss count per playoff
 * series, the current series index and its SeriesData, and counters for bonus-game tries, win
 * streak and trophies. AdvanceToNextSeries files the finished series' playoff losses and resets
 * per-series state. AdvanceToNextSeason resets per-season state, keeps the trophy counts and
 * submits a leaderboard score built from the save game. DiffersFrom, HasNontrivialData,
 * CollectDifferences and Validate compare or check these fields. Fields marked OptionalField take
 * their default values when older serialized data lacks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

[Serializable]
public class SeasonData {
	public int[] RegularSeasonPlayerScores = new int[Season.SeasonLength];

	public int[] RegularSeasonOpponentScores = new int[Season.SeasonLength];

    /// <summary>
    /// Indexed by SeriesNumber minus Season.SeasonLength in AdvanceToNextSeries, so four playoff
    /// series have a slot here.
    /// </summary>
    public int[] PlayoffLosses = new int[4];

    public const int MaxBonusGameTries = 3;
	
	public int SeasonNumber;

    public int SeriesNumber;

    /// <summary>
    /// Read through FinishedBonusGame, which also treats running out of tries as finished.
    /// </summary>
    [OptionalField(VersionAdded = 2)]
    private bool finishedBonusGame;

    [OptionalField(VersionAdded = 2)]
    public int BonusGameTries;

    public SeriesData CurrentSeries;

    public int CurrentWinningGameStreak;

    public int ConferenceTrophiesWon;

    public int StanleyCupsWon;

    [OptionalField(VersionAdded = 3)]
    public bool UnlockedTeamPlay;

    public SeasonData() {
        CurrentSeries = new SeriesData();
    }

    public SeasonData(int seasonNumber, int seriesNumber, bool finishedTheBonusGame, int bonusGameTries, 
        int currentWinningGameStreak, int conferenceTrophiesWon, int stanleyCupsWon) {
        this.SeasonNumber = seasonNumber;
        this.SeriesNumber = seriesNumber;
        this.finishedBonusGame = finishedTheBonusGame;
        this.BonusGameTries = bonusGameTries;
        this.CurrentWinningGameStreak = currentWinningGameStreak;
        this.ConferenceTrophiesWon = conferenceTrophiesWon;
        this.StanleyCupsWon = stanleyCupsWon;
    }

    public bool FinishedBonusGame {
        get {
            // Example: with the flag false and BonusGameTries at 3, this returns true. The setter
            // changes only the flag and leaves the tries count as it is.
            return finishedBonusGame || BonusGameTries >= MaxBonusGameTries;
        }
        set {
            finishedBonusGame = value;
        }
    }

    public float Progress {
        get {
            // The float cast avoids integer division, which would give 0 for every SeriesNumber
            // below TotalLength.
            return SeriesNumber / (float)Season.TotalLength;
        }
    }

    public bool DiffersFrom(SeasonData other) {
        // A null other counts as different. The raw bonus flag is compared, but BonusGameTries is
        // not, so a change only in tries returns false.
        return other == null
            || SeasonNumber != other.SeasonNumber
            || SeriesNumber != other.SeriesNumber
            || CurrentWinningGameStreak != other.CurrentWinningGameStreak
            || ConferenceTrophiesWon != other.ConferenceTrophiesWon
            || StanleyCupsWon != other.StanleyCupsWon
            || CurrentSeries.DiffersFrom(other.CurrentSeries)
            || !RegularSeasonPlayerScores.SequenceEqual(other.RegularSeasonPlayerScores)
            || !RegularSeasonOpponentScores.SequenceEqual(other.RegularSeasonOpponentScores)
            || !PlayoffLosses.SequenceEqual(other.PlayoffLosses)
            || UnlockedTeamPlay != other.UnlockedTeamPlay
            || finishedBonusGame != other.finishedBonusGame;
    }

    /// <summary>
    /// Only the first score slot is checked, since the first game fills it before any later slot.
    /// A bonus game's tries count too: a season without them is dropped when the save is written.
    /// </summary>
    public bool HasNontrivialData() {
        return SeasonNumber > 0
            || SeriesNumber > 0
            || CurrentWinningGameStreak > 0
            || ConferenceTrophiesWon > 0
            || StanleyCupsWon > 0
            || CurrentSeries.HasNontrivialData()
            || RegularSeasonPlayerScores[0] != 0
            || RegularSeasonOpponentScores[0] != 0
            || PlayoffLosses[0] != 0
            || finishedBonusGame || BonusGameTries > 0;
    }

    public void CollectDifferences(SeasonData originalSeasonData, List<Difference> differences, string prefix) {
		// The original value goes first and the current value second. The two index fields pass
		// Difference.DisplayPlusOne and the counters pass null. The bonus-game fields and
		// UnlockedTeamPlay are not collected.
		Difference.AddNewIfDifferent<int>(differences, prefix, "SeasonNumber", originalSeasonData.SeasonNumber, SeasonNumber, Difference.DisplayPlusOne);  
        Difference.AddNewIfDifferent<int>(differences, prefix, "SeriesNumber", originalSeasonData.SeriesNumber, SeriesNumber, Difference.DisplayPlusOne);  
        Difference.AddNewIfDifferent<int>(differences, prefix, "CurrentWinningGameStreak", originalSeasonData.CurrentWinningGameStreak, CurrentWinningGameStreak, null);  
        Difference.AddNewIfDifferent<int>(differences, prefix, "ConferenceTrophiesWon", originalSeasonData.ConferenceTrophiesWon, ConferenceTrophiesWon, null);  
        Difference.AddNewIfDifferent<int>(differences, prefix, "StanleyCupsWon", originalSeasonData.StanleyCupsWon, StanleyCupsWon, null);
        CurrentSeries.CollectDifferences(originalSeasonData.CurrentSeries, differences, prefix + ".CurrentSeries");

        Difference.AddForEachListItemDifferent<int>(differences, prefix, "RegularSeasonPlayerScores", originalSeasonData.RegularSeasonPlayerScores, RegularSeasonPlayerScores);
        Difference.AddForEachListItemDifferent<int>(differences, prefix, "RegularSeasonOpponentScores", originalSeasonData.RegularSeasonOpponentScores, RegularSeasonOpponentScores);
        Difference.AddForEachListItemDifferent<int>(differences, prefix, "PlayoffLosses", originalSeasonData.PlayoffLosses, PlayoffLosses);
    }

    public void AdvanceToNextSeries() {
        if (Season.IsPlayoffSeries(SeriesNumber)) {
            // This must run before CurrentSeries is replaced below, because it reads the finished
            // series' Losses.
            PlayoffLosses[SeriesNumber - Season.SeasonLength] = CurrentSeries.Losses;
        }
        SeriesNumber++;
        // Bonus-game state is per series, so both the flag and the tries count start over for the
        // next one.
        finishedBonusGame = false;
        BonusGameTries = 0;
        CurrentSeries = new SeriesData();
    }

    public void LoseSeason(SaveGame saveGame) {
        // Clears the Stanley Cup streak in the save's stats before the normal season rollover.
        saveGame.Stats.Data.CurrentStanleyCupStreak = 0;

        AdvanceToNextSeason(saveGame);
    }

    public void AdvanceToNextSeason(SaveGame saveGame) {
        SeasonNumber++;
        // ConferenceTrophiesWon, StanleyCupsWon, UnlockedTeamPlay and the bonus-game fields are
        // not reset here and carry over into the new season.
        CurrentSeries = new SeriesData();
        SeriesNumber = 0;
        CurrentWinningGameStreak = 0;
        // The arrays are reallocated with their current lengths, so a loaded array keeps its size
        // even if Season.SeasonLength differs.
        RegularSeasonPlayerScores = new int[RegularSeasonPlayerScores.Length];
        RegularSeasonOpponentScores = new int[RegularSeasonOpponentScores.Length];
        PlayoffLosses = new int[PlayoffLosses.Length];

        AnalyticsVariables.SetCurrent_season_numberBecauseGameplay(SeasonNumber);

        // Sums the SeasonNumber of every season entry in the save. For example, entries at 3 and 1
        // submit 4.
        int totalSeasons = 0;
        foreach (KeyValuePair<int, SeasonData> kvp in saveGame.GameData.Seasons) {
            totalSeasons += kvp.Value.SeasonNumber;
        }
        LeaderboardsManager.SubmitScore("YOUR_SEASONS_ENDED_LEADERBOARD_ID", totalSeasons);
    }

    public override string ToString() {
        return string.Format("[SeasonData: SeasonNumber={0}, SeriesNumber={1}, CurrentWinningGameStream={2}, ConferenceTrophiesWon={3}, StanleyCupsWon={4}, CurrentSeries={5}, PlayerScores={6}, OpponentScores={7}, PlayoffLosses={8}]", 
            SeasonNumber, SeriesNumber, CurrentWinningGameStreak, ConferenceTrophiesWon, StanleyCupsWon, CurrentSeries, ToStringArray(RegularSeasonPlayerScores), ToStringArray(RegularSeasonOpponentScores), ToStringArray(PlayoffLosses));
    }

    private static string ToStringArray(int[] arr) {
        // For example, the array {1,0,2} becomes "[1,0,2]".
        return "[" + string.Join(",", arr.Select(e => e.ToString()).ToArray()) + "]";
    }

    public bool Validate() {
        // Only checks for non-negative counters and non-null arrays. Array lengths and score
        // values are not checked.
        return SeasonNumber >= 0
            && SeriesNumber >= 0
            && CurrentSeries.Validate()
            && RegularSeasonPlayerScores != null
            && RegularSeasonOpponentScores != null
            && PlayoffLosses != null;
    }
}
