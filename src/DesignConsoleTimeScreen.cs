/*
 * Design console screen for viewing and shifting the game's idea of the current time. The sliders
 * build a pending TimeSpan that takes effect only when Add Adjustment adds it to
 * TimeUtil.TimeOffset. UpdateDisplay rewrites the text controls held in fields. It runs after
 * every input change, and from OnGUI once at least a second has passed since the last refresh.
 */
using System;
using Rebar.Util;

public class DesignConsoleTimeScreen : DesignConsoleScreen {

    //Header
    TimeDisplayStyle timeDisplay;

    //Output
    DesignConsoleTextControl actualTime;
    DesignConsoleTextControl adjustment;
    DesignConsoleTextControl adjusted;
    DesignConsoleTextControl additionalAdjustment;
    DesignConsoleTextControl newAdjustedTime;
    DesignConsoleTextControl currentSessionLength;
    DesignConsoleTextControl totalSessionLength;

    //Input
    int days;
    int hours;
    int minutes;
    int seconds;

    DateTime lastUpdate;
    #region OnScreen Editing
    public DesignConsoleTimeScreen()
        : base("Time") {

        // timeDisplay starts as Local, the enum's first value, and the grid writes the chosen
        // style back before refreshing.
        AddEnumSelectionGrid("Display", timeDisplay, (TimeDisplayStyle t) => { timeDisplay = t; UpdateDisplay(); });

        actualTime = AddText("Actual Time: (Local)");
        adjustment = AddText("Adjustment: ");
        adjusted = AddText("Adjusted Time: (Local)");

        AddText("Add additional adjustment:");

        AddIntSlider("Days", -15, 15, () => days, f => { days = (int)f; UpdateDisplay(); });
        AddIntSlider("Hours", -24, 24, () => hours, f => { hours = (int)f; UpdateDisplay(); });
        AddIntSlider("Minutes", -60, 60, () => minutes, f => { minutes = (int)f; UpdateDisplay(); });
        AddIntSlider("Seconds", -60, 60, () => seconds, f => { seconds = (int)f; UpdateDisplay(); });

        additionalAdjustment = AddText("Additional Adjustment: ");
        newAdjustedTime = AddText("New Time After Adjustment: ");

        AddButton("Add Adjustment", AddAdjustment);
        AddButton("Reset Sliders", ResetSliders);
        AddButton("Remove all adjustments", ResetAdjustment);

        currentSessionLength = AddText("Current Session: ");

        totalSessionLength = AddText("Total Time In App: ");

        UpdateDisplay();
    }

    TimeSpan NewAdjustment {
        // TimeSpan normalises out-of-range parts: days 1 with hours -24 gives zero, and minutes 60
        // becomes one hour.
        get { return new TimeSpan(days, hours, minutes, seconds); }
    }
    #endregion

    #region Implementation

    private enum TimeDisplayStyle {Local, UTC}

    public override void OnGUI(DesignConsoleDisplayer displayer) {
        if ((DateTime.Now - lastUpdate).TotalSeconds >= 1) {
            UpdateDisplay();
        }

        base.OnGUI(displayer);
    }

    void UpdateDisplay() {
        lastUpdate = DateTime.Now;
        string displayString;
        Func<DateTime, DateTime> timeConversion;
        if (timeDisplay == TimeDisplayStyle.Local) {
            displayString = " (local)";
            timeConversion = d => d.ToLocalTime();
        } else {
            displayString = " (UTC)";
            timeConversion = d => d.ToUniversalTime().ToUniversalTime().ToUniversalTime().ToUniversalTime().ToUniversalTime();
        }


        DateTime currentTime = TimeUtil.BestGuessCurrentDateTime;
        TimeSpan currentAdjustment = TimeUtil.TimeOffset;
        
        // Actual time is found by removing the current offset from the best-guess time, while
        // Adjusted shows the best-guess time unchanged.
        actualTime.Text = "Actual Time: " + timeConversion(currentTime - currentAdjustment) + displayString;
        adjustment.Text = "Adjustment: " + currentAdjustment;
        adjusted.Text = "Adjusted Time: " + timeConversion(currentTime) + displayString;

        additionalAdjustment.Text = "Additional Adjustment: " + NewAdjustment;
        newAdjustedTime.Text = "New Time After Adjustment: " + timeConversion(currentTime + NewAdjustment) + displayString;

        // Session times are divided by 1000 and truncated before formatting, so they are treated
        // as milliseconds and passed on as whole seconds; for example, 90500 becomes 90.
        currentSessionLength.Text = "Current Session: " + StringFormatting.FormatTotalPlayTime((int)(TimeUtil.AppCurrentSessionTime / 1000));
        totalSessionLength.Text = "Total Time In App: " + StringFormatting.FormatTotalPlayTime((int)(TimeUtil.AppTotalSessionTime / 1000));
    }

    void AddAdjustment() {
        // The pending amount is added to the existing offset rather than replacing it, and the
        // sliders are then zeroed so a second click does not add it again.
        TimeUtil.TimeOffset += NewAdjustment;

        ResetSliders();
        UpdateDisplay();
    }


    void ResetSliders() {
        days = 0;
        hours = 0;
        minutes = 0;
        seconds = 0;

        UpdateDisplay();
    }

    void ResetAdjustment() {
        // Clearing sets the offset to zero ticks but leaves the slider values as they are.
        TimeUtil.TimeOffset = new TimeSpan(0);
        UpdateDisplay();
    }
    #endregion
}
