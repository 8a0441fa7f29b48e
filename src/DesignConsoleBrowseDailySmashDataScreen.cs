/*
 * Edits a save game's daily smash data from the debug console. Controls are built once in the
 * constructor, and each delegate writes straight into the captured DailySmashData. The reset time
 * label does not redraw itself, so every button that moves ResetTime calls UpdateExpirationTime
 * afterwards.
 */
using System;
using Rebar.Util;
using UnityEngine;

public class DesignConsoleBrowseDailySmashDataScreen : DesignConsoleScreen
{
    private DesignConsoleTextControl expiringTime;
    private SaveGame SaveGame;

    public DesignConsoleBrowseDailySmashDataScreen(SaveGame saveGame) : base("Daily Smash Data")
    {
        this.SaveGame = saveGame;

        DailySmashData data = saveGame.GameData.DailySmash;

        // The Days slider reaches past 30 when more days are already completed, so the current
        // value fits.
        AddIntSlider("Days", 0, Mathf.Max(30, data.CompletedDays), data.CompletedDays, delegate(float f) { data.CompletedDays = (int) f; });
        AddIntSlider("Plays Today", 0, 3, data.PlaysToday, delegate(float f) { data.PlaysToday = (int) f; });

        AddToggle("Paid for next play", data.PaidForNextPlay, delegate(bool b) { data.PaidForNextPlay = b; });

        expiringTime = new DesignConsoleTextControl(string.Empty);
        AddControl(expiringTime);
        UpdateExpirationTime();

        AddButton("Make available in 1 minute", delegate
        {
            data.ResetTime = TimeUtil.BestGuessCurrentDateTime + new TimeSpan(0, 1, 0);
            UpdateExpirationTime();
        });

        AddButton("Make available in 10 seconds", delegate
        {
            data.ResetTime = TimeUtil.BestGuessCurrentDateTime + new TimeSpan(0, 0, 10);
            UpdateExpirationTime();
        });

        AddButton("Make available right now", delegate
        {
            data.ResetTime = TimeUtil.BestGuessCurrentDateTime;
            UpdateExpirationTime();
        });

        AddButton("Make expire right now", delegate
        {
            // Sets ResetTime to 23 h 59 m 59 s before the current best-guess time.
            data.ResetTime = TimeUtil.BestGuessCurrentDateTime - new TimeSpan(23, 59, 59);
            UpdateExpirationTime();
        });
    }

    private void UpdateExpirationTime()
    {
        // The G format prints the general date and long time pattern for the current culture.
        expiringTime.Text = "Reset Time: " + this.SaveGame.GameData.DailySmash.ResetTime.ToString("G");
    }
}
