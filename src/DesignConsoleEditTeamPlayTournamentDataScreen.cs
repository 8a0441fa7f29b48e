/*
 * Shows one tournament's TeamPlay record from a save game and lets it be edited, remembered or
 * forgotten. OnGUI looks up the record by ID again on every call, so after Remember or Forget the
 * next frame shows either the editor or the not-found message.
 */
using System;

public class DesignConsoleEditTeamPlayTournamentDataScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;
    private long TournamentID;
    
    public DesignConsoleEditTeamPlayTournamentDataScreen(SaveGame saveGame, long tournamentID)
        : base("Edit tournament " + tournamentID)
    {
        SaveGame = saveGame;
        TournamentID = tournamentID;
    }
    
    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        TournamentData data;
        if (!SaveGame.GameData.TeamPlay.TournamentData.TryGetValue(TournamentID, out data))
        {
            DesignConsoleTextControl.DisplayOnce("Nothing is known about tournament " + TournamentID);
            if (DesignConsoleButtonControl.DisplayOnce("Remember Tournament " + TournamentID))
            {
                SaveGame.GameData.TeamPlay.RememberTournament(TournamentID);
            }
            // Returns after drawing the not-found controls so no fields are drawn for a record
            // that does not exist.
            return;
        }

        DesignConsoleTextControl.DisplayOnce("ID", data.ID.ToString());
        string scoresSubmitted = DesignConsoleTextFieldControl.DisplayOnce("Scores submitted", data.ScoresSubmitted.ToString());
        // TryParse sets the value to zero when the text is not a valid integer, so clearing the
        // field or typing 12a stores 0.
        Int32.TryParse(scoresSubmitted, out data.ScoresSubmitted);
        data.Joined = DesignConsoleToggleControl.DisplayOnce("Joined", data.Joined);
        data.Finished = DesignConsoleToggleControl.DisplayOnce("Finished", data.Finished);
        data.WantsReminder = DesignConsoleToggleControl.DisplayOnce("WantsReminder", data.WantsReminder);

        if (DesignConsoleButtonControl.DisplayOnce("Forget Tournament " + TournamentID))
        {
            SaveGame.GameData.TeamPlay.ForgetTournament(TournamentID);
        }
    }
}
