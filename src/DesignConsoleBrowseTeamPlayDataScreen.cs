/*
 * Provides a debug console screen for team-play data: an editable player ID, a read-only name and
 * notification key, a list of active tournaments, and a field plus button that opens an edit
 * screen for a tournament by ID. The tournament label is kept in a field and rebuilt by
 * UpdateActiveTournaments in the constructor and again in OnAppear and OnShow. A second button
 * builds a screen on the fly whose sliders edit the notification key's timestamp one field at a
 * time.
 */
using UnityEngine;
using System;

public class DesignConsoleBrowseTeamPlayDataScreen : DesignConsoleScreen
{
    #region Data

    /// <summary>
    /// Player ID of current user
    /// </summary>
    private DesignConsoleTextControl playerID;

    /// <summary>
    /// Active Tournament going on
    /// </summary>
    private DesignConsoleTextControl activeTournaments;

    /// <summary>
    /// For entry in new tournaments
    /// </summary>
    private DesignConsoleTextFieldControl newActiveTournament;

    private SaveGame SaveGame;

    #endregion


    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveGame">SaveGame Reference</param>
    public DesignConsoleBrowseTeamPlayDataScreen(SaveGame saveGame) : base("Team Play Data")
    {
        this.SaveGame = saveGame;
        TeamPlayData data = saveGame.GameData.TeamPlay;
        
        AddTextField("Player ID: ", data.PlayerID.ToString(),
            delegate(string s)
            {
                ulong uintValue;
                // Text that does not parse as an unsigned 64-bit number is ignored, leaving the ID
                // and label unchanged; on success the read-only label below is refreshed.
                if(UInt64.TryParse(s, out uintValue))
                {
                    data.PlayerID = uintValue;
                    this.playerID.Text = "Player ID: " + data.PlayerID;
                }
            });
        this.playerID = AddText("Player ID: " + data.PlayerID);
        AddText("TeamPlayName: " + data.TeamPlayName);
        AddText("Tournament Notification Key: " + data.NotificationKey);
        AddButton("Change Notification Key", GotoChangeNotificationKeyScreen);
        
        this.activeTournaments = AddText("Tournaments: ");
        UpdateActiveTournaments();
        
        // The field starts at 1 and has no callback, because its text is read only when Edit
        // Tournament is pressed.
        this.newActiveTournament = AddTextField("New Tournament ID:", 1.ToString(), null);
        AddButton("Edit Tournament", EditTournament);
    }

    #endregion

    #region Implementation

    private void EditTournament(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        long value;
        // Non-numeric text does nothing; a valid number opens the tournament edit screen for that
        // ID.
        if(long.TryParse(newActiveTournament.Text, out value))
        {
            parameters.Displayer.PushScreen(new DesignConsoleEditTeamPlayTournamentDataScreen(this.SaveGame, value));
        }
    }

    private void UpdateActiveTournaments()
    {
        TeamPlayData data = this.SaveGame.GameData.TeamPlay;

        string tournaments = string.Empty;
        foreach(var kvp in data.TournamentData)
        {
            // Each entry is the pair's string form followed by a comma and space; the trailing
            // separator is cut below, so two entries give "a, b" rather than "a, b, ".
            tournaments += kvp + ", ";
        }

        if(data.TournamentData.Count == 0)
        {
            tournaments = "(none)";
        }
        else
        {
            tournaments = tournaments.Substring(0, tournaments.Length - 2);
        }

        activeTournaments.Text = "Active tournaments: " + tournaments;
    }

    private void GotoChangeNotificationKeyScreen(DesignConsoleButtonControl.ButtonClickParameters param)
    {
        DesignConsoleScreen screen = new DesignConsoleScreen("Change Tournament Notification Time");
        
        TeamPlayData data = this.SaveGame.GameData.TeamPlay;

        DesignConsoleTextControl text = screen.AddText("Tournament Notification Key: " + data.NotificationKey);
        // This local copy is updated by UpdateTimestamp, so each slider computes its offset from
        // the latest timestamp rather than the one at screen creation.
        DateTime timestamp = data.NotificationKey.Timestamp;

        DateTime now = DateTime.Now;

        Action<DateTime> UpdateTimestamp = delegate(DateTime d)
        {
            timestamp = d;
            data.NotificationKey.Timestamp = d;
            text.Text = "Tournament Notification Key: " + data.NotificationKey;
        };

        // With the current year N, the range runs from the lower of N−2 and the stamp's year up to
        // N+2, or only N when the stamp is more than 20 years old; the stamp's year is always
        // included, so a stamp from N−30 gives N−30 to N.
        screen.AddIntSlider("year", Mathf.Min(now.Year - 2, timestamp.Year),
            Mathf.Max(now.Year - timestamp.Year > 20 ? now.Year : now.Year + 2, timestamp.Year),
            timestamp.Year, delegate(float f) { UpdateTimestamp(timestamp.AddYears((int)f - timestamp.Year)); });
        screen.AddIntSlider("month", 1, 12, timestamp.Month,
            delegate(float f) { UpdateTimestamp(timestamp.AddMonths((int)f - timestamp.Month)); });
        // Each slider adds the difference between the chosen and current field, so only that field
        // moves; the day is capped at the month's length, so picking 31 in a 30-day month gives
        // day 30.
        screen.AddIntSlider("day", 1, 31, timestamp.Day,
            delegate(float f) { UpdateTimestamp(timestamp.AddDays(Mathf.Min((int)f, DateTime.DaysInMonth(timestamp.Year, timestamp.Month)) - timestamp.Day)); });
        screen.AddIntSlider("hour", 0, 23, timestamp.Hour,
            delegate(float f) { UpdateTimestamp(timestamp.AddHours((int)f - timestamp.Hour)); });
        screen.AddIntSlider("minute", 0, 59, timestamp.Minute,
            delegate(float f) { UpdateTimestamp(timestamp.AddMinutes((int)f - timestamp.Minute)); });
        screen.AddIntSlider("second", 0, 59, timestamp.Second,
            delegate(float f) { UpdateTimestamp(timestamp.AddSeconds((int)f - timestamp.Second)); });
        
        param.Displayer.PushScreen(screen);
    }
    
    /// <summary>
    /// Event handler for when our screen appears
    /// </summary>
    public override void OnAppear()
    {
        base.OnAppear();
        UpdateActiveTournaments();
    }
    
    /// <summary>
    /// Event Handler for when our screen shows 
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();  
        UpdateActiveTournaments();
    }

    #endregion
}
