/// <summary>
/// Gives the debug console a screen for choosing the player's team and editing season progress. The
/// constructor adds a team slider and a group of season and series sliders that appear only once a
/// team is chosen, each reading and writing the save game's game data through delegates. OnGUI then
/// draws immediate-mode controls on each call for the bonus game and for the current series' wins
/// and losses, depending on the series number.
/// </summary>
public class DesignConsoleBrowseSeasonDataScreen : DesignConsoleScreen
{
    #region Private fields

    private SaveGame SaveGame;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveGame">SaveGame Reference</param>
    public DesignConsoleBrowseSeasonDataScreen(SaveGame saveGame) : base("Season Data")
    {
        SaveGame = saveGame;
        GameData gameData = saveGame.GameData;
        // The range starts at -1, and any value below 0 hides the season group below; the label
        // shows the team name for the slider's value.
        AddOtherSlider(
            "Player team", -1.0f, Team.Teams.Length - 1, gameData.PlayerTeamIdentifier,
            delegate(float f) { gameData.SetPlayerTeamIdentifier((int)f); }, f => Team.GetTeamName((int)f));
        
        AddGroup(
            delegate
            {
                return gameData.PlayerTeamIdentifier >= 0;
            },
            new DesignConsoleSliderControl("Season", 1, 100,
                delegate { return gameData.Season.SeasonNumber + 1; },
                delegate(float f) { gameData.Season.SeasonNumber = (int)f - 1; },
                DesignConsoleSliderControl.IntDisplayer),
            new DesignConsoleSliderControl("Series", 1, 34,
                delegate { return gameData.Season.SeriesNumber + 1; },
                delegate(float f) { gameData.Season.SeriesNumber = (int)f - 1; },
                DesignConsoleSliderControl.IntDisplayer));
    }
    
    #endregion

    #region Implementation

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        SeasonData seasonData = this.SaveGame.GameData.Season;
        bool hideRegular = false;
        if(Season.HasBonusGame(seasonData.SeriesNumber))
        {
            bool value = seasonData.FinishedBonusGame;
            // Drawn on every call, so the value is written back only when the user actually flips
            // the toggle.
            bool newValue = DesignConsoleToggleControl.DisplayOnce("Finished Bonus Game", value);
            if(newValue != value)
            {
                seasonData.FinishedBonusGame = newValue;
            }
            
            seasonData.BonusGameTries = (int)DesignConsoleSliderControl.DisplayOnce("Bonus Game Tries", 0, 3, seasonData.BonusGameTries,
                DesignConsoleSliderControl.IntDisplayer);
            // While a bonus game exists and is unfinished, the regular wins and losses sliders are
            // hidden.
            hideRegular = !seasonData.FinishedBonusGame;
        }

        int seriesLength = SeasonManager.SeriesLengthForSeriesIndex(seasonData.SeriesNumber);
        if(!hideRegular && seriesLength > 1)
        {
            // Each maximum is half the series length by integer division, so a seven-game series
            // allows 0 to 3 wins and 0 to 3 losses; a series of length 1 or less shows no sliders.
            seasonData.CurrentSeries.Wins = (int)DesignConsoleSliderControl.DisplayOnce("Wins", 0, seriesLength / 2, seasonData.CurrentSeries.Wins,
                DesignConsoleSliderControl.IntDisplayer);
            seasonData.CurrentSeries.Losses = (int)DesignConsoleSliderControl.DisplayOnce("Losses", 0, seriesLength / 2, seasonData.CurrentSeries.Losses,
                DesignConsoleSliderControl.IntDisplayer);
        }
    }
    
    #endregion
}
