/*
 * Builds a debug console screen of toggles and sliders that edit tutorial flags, team-play hints,
 * the streak hint counter and skin color on a save game. The constructor caches the save game's
 * preferences, prefs and team-play objects, then CreateControls adds the controls, each of which
 * writes straight back into one of those objects when changed. The two bulk buttons call ModifyAll
 * to set the flags it covers at once, then clear and rebuild the controls so they show the new
 * values.
 */
using System;

public class DesignConsoleBrowsePreferencesDataScreen : DesignConsoleScreen
{
    #region Private fields

    private PreferencesData preferences;
    private TeamPlayData teamPlayData;

    private Prefs prefs;
    private SaveGame saveGame;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveGameData">SaveGame Reference</param>
    public DesignConsoleBrowsePreferencesDataScreen(SaveGame saveGameData) : base("Preferences Data")
    {
        this.saveGame = saveGameData;
        this.preferences = this.saveGame.PreferencesData;
        this.teamPlayData = this.saveGame.GameData.TeamPlay;
        this.prefs = this.saveGame.Prefs;
        CreateControls();
    }

    private void CreateControls()
    {
        AddButton("Select All", SelectAll);
        AddButton("Select None", DeselectAll);

        AddToggle("Finished Tutorial", this.preferences.PlayedTutorial, delegate(bool b) { this.prefs.PlayedTutorial = b; });
        AddText("Has Seen Tutorials:");
        foreach(string name in Enum.GetNames(typeof(TutorialPrefs)))
        {
            // Copies the loop variable so each toggle's delegate captures its own tutorial name;
            // under older C# rules a foreach variable is shared by all iterations, and every
            // delegate would then see the last name.
            string currentName = name;
            AddToggle(name, this.saveGame.Prefs.GetHasSeenTutorial(currentName), delegate(bool b) { this.prefs.SetHasSeenTutorial(currentName, b); });
        }
           
        AddToggle("Unlocked Team Play", this.teamPlayData.UnlockedTeamPlay, delegate(bool b) { this.teamPlayData.UnlockedTeamPlay = b; });
        AddToggle("Viewed Team Play Hint One", this.preferences.ViewedTeamPlayHintOne, delegate(bool b) { this.preferences.ViewedTeamPlayHintOne = b; });
        AddToggle("Viewed Team Play Hint Two", this.preferences.ViewedTeamPlayHintTwo, delegate(bool b) { this.preferences.ViewedTeamPlayHintTwo = b; });
        AddToggle("Viewed Team Play Hint Three", this.preferences.ViewedTeamPlayHintThree, delegate(bool b) { this.preferences.ViewedTeamPlayHintThree = b; });
        AddToggle("Viewed Team Play Lost Game Hint", this.preferences.ViewedTeamPlayLostGameHint, delegate(bool b) { this.preferences.ViewedTeamPlayLostGameHint = b; });
        AddIntSlider("Great Streak Counter", 0, 5, this.preferences.GreatStreakHintCounter, (float f) => { this.preferences.GreatStreakHintCounter = (int)f; });
        AddIntSlider("Skin Color", 0, 3, this.preferences.SkinColor, (float f) => { this.preferences.SkinColor = (int)f; });
    }

    private void SelectAll(DesignConsoleButtonControl.ButtonClickParameters param)
    {
        ModifyAll(true);
        // The toggles were given plain values at creation rather than getters, so the screen is
        // cleared and rebuilt to show what ModifyAll just wrote.
        ClearScreen();
        CreateControls();
    }

    private void DeselectAll(DesignConsoleButtonControl.ButtonClickParameters param)
    {
        ModifyAll(false);
        ClearScreen();
        CreateControls();
    }

    /// <summary>
    /// Writes PlayedTutorial into both the preferences data and prefs, marks every TutorialPrefs
    /// name, and sets the team-play unlock and the three numbered hints; the lost-game hint, streak
    /// counter and skin color keep their values.
    /// </summary>
    private void ModifyAll(bool value)
    {
        this.preferences.PlayedTutorial = value;
        this.prefs.PlayedTutorial = value;

        foreach(string name in Enum.GetNames(typeof(TutorialPrefs)))
        {
            this.prefs.SetHasSeenTutorial(name, value);
        }

        this.teamPlayData.UnlockedTeamPlay = value;
        this.preferences.ViewedTeamPlayHintOne = value;
        this.preferences.ViewedTeamPlayHintTwo = value;
        this.preferences.ViewedTeamPlayHintThree = value;
    }

    #endregion
}
