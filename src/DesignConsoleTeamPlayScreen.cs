/*
 * Design console screen for exercising Team Play. It shows whether the session is disabled, edits
 * flags in the save game and the configuration, and offers buttons to submit points, fake
 * point-submission and tournament-end notifications, open the data browser and resynchronise
 * tournaments. The simulation buttons fetch a tournament schedule asynchronously and post their
 * notifications from inside nested callbacks, so their effect arrives after the click has
 * returned.
 */
using UnityEngine;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;

public class DesignConsoleTeamPlayScreen : DesignConsoleScreen {

    public DesignConsoleTeamPlayScreen(SaveGame saveGame)
        : base("Team Play") {
        AddText(TeamPlaySession.Disabled ? "TEAM PLAY DISABLED" : "Team Play Enabled.");
        AddToggle("Unlocked Team Play", saveGame.GameData.TeamPlay.UnlockedTeamPlay, b => saveGame.GameData.TeamPlay.UnlockedTeamPlay = b);
        AddButton("Submit Points", SubmitPoints);
        AddButton("Simulate successful point submission", SimulateSuccessfulPointSubmission);
        AddButton("Simulate tournament ending", SimulateTournamentEnding);
        AddButton("Team Play Data", GotoTeamPlayDataScreen);
        AddButton("Check for ended seasons", CheckForPotentiallyEndedTournaments);


        AddToggle("Use Test Team Play Server", GameplayConfigurationConstants.Instance.UseTestTeamPlayServer, value => {
            GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = value;

            // Switching servers also clears the stored player ID to 0 and sets the session's
            // test-database flag to the same value as the toggle.
            TelratraSaveManager.Instance.CurrentSaveGame.GameData.TeamPlay.PlayerID = 0;
            TelratraSaveManager.Instance.CurrentSaveGame.TeamPlay.Session.UseTestDatabase = value;
        });
        AddText("Use the slider below to create multiple Team Play accounts linked to the same Facebook account. (0 means the default, normal account.) You may need to log out and back in again for changes here to take effect.");
        // The slider value arrives as a float and is truncated to int before it is stored.
        AddIntSlider("Account Key Prefix", 0, 30, GameplayConfigurationConstants.Instance.TeamPlayAccountKeyPrefix, f => GameplayConfigurationConstants.Instance.TeamPlayAccountKeyPrefix = (int)f);
    }

    /// <summary>
    /// Mirrors the flag into PlayerPrefs as its inverse: 1 when enabled, 0 when disabled.
    /// </summary>
    void SetTeamPlayDisabled(bool disabled) {
        TeamPlaySession.Disabled = disabled;

        PlayerPrefs.SetInt("TeamPlayEnabled", disabled ? 0 : 1);
    }

    void SubmitPoints() {

        // Submits a fixed 1000 points for the current save game.
        TelratraSaveManager.Instance.CurrentSaveGame.TeamPlay.SubmitPoints(1000);
    }

    void SimulateSuccessfulPointSubmission() {
        // Requests a schedule, then the current tournaments, then posts TeamPlayPointsSubmitted
        // with the first tournament mapped to 4321 points under the tournamentsToPoints key.
        TelratraSaveManager.Instance.CurrentSaveGame.TeamPlay.Session.TournamentScheduleFactory.Get(1, TeamPlaySession.NoTimeRequirement, null, (response, schedule) => {
            schedule.GetCurrentTournaments((response2, tournaments) => {
                Debug.Log("Simulating point submission");
                Rebar.Util.NotificationCenter.DefaultCenter.PostNotification("TeamPlayPointsSubmitted", null, new System.Collections.Generic.Dictionary<string, object> { { "tournamentsToPoints", new System.Collections.Generic.Dictionary<Tournament, int> { { tournaments[0], 4321 } } } });
            });
        });
    }

    private void SimulateTournamentEnding() {

        var saveGame = TelratraSaveManager.Instance.CurrentSaveGame;

        saveGame.TeamPlay.Session.TournamentScheduleFactory.Get(1, TeamPlaySession.NoTimeRequirement, null, (response, schedule) => {
            schedule.GetRecentTournaments((response2, tournaments) => {
                // The first recent tournament is forgotten and then joined again in the save data,
                // and is then posted as ended. A null or empty list does nothing.
                if (tournaments != null && tournaments.Length > 0) {
                    Debug.Log("Simulating tournament ending");

                    saveGame.GameData.TeamPlay.ForgetTournament(tournaments[0].TournamentID);
                    saveGame.GameData.TeamPlay.JoinTournament(tournaments[0].TournamentID);

                    NotificationCenter.DefaultCenter.PostNotification("TeamPlayTournamentEndedNotification", tournaments[0]);
                }
            });
        });
    }

    void GotoTeamPlayDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
        parameters.Displayer.PushScreen(new DesignConsoleBrowseTeamPlayDataScreen(TelratraSaveManager.Instance.CurrentSaveGame));
    }

    private void CheckForPotentiallyEndedTournaments() {

        TelratraSaveManager.Instance.CurrentSaveGame.TeamPlay.SynchronizeTournaments(null);
    }
}
