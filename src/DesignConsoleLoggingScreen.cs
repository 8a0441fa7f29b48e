/*
 * Sets logging switches and can capture Unity log messages into an in-screen viewer. Toggles write
 * straight to Sauron, AnalyticsLog, LocalNotificationManager and GameplayConfigurationConstants,
 * and two of them are also saved to PlayerPrefs. Captured messages are kept in a static list
 * shared by all instances. Any change to that list or to the stack-trace option clears the cached
 * joined text, and OnGUI rebuilds it on its next call.
 */
using Rebar;
using Rebar.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;

public class DesignConsoleLoggingScreen : DesignConsoleScreen
{
    public DesignConsoleLoggingScreen() : base("Logging")
    {
        this.AddEnumSelectionGrid("Sauron Logging", Sauron.DebugMessageLevel, SetLogLevel, 2);
        this.AddToggle("Analytics Logging", AnalyticsLog.EchoMessagesToConsole, SetAnalyticsLogging);
        this.AddToggle("Local Notification Logging", LocalNotificationManager.LogNotifications, value => LocalNotificationManager.LogNotifications = value);
        this.AddToggle("Instant Local Notifications", GameplayConfigurationConstants.Instance.NotificationsImmediate, value => GameplayConfigurationConstants.Instance.NotificationsImmediate = value);

        this.AddToggle("Read Logs Here", ReadingLogs, SetReadingLogs);
        this.AddToggle("Show Stack Trace", IncludeStackTrace, value =>
        {
            IncludeStackTrace = value;
            RefreshDisplay();
        });

        this.AddButton("Clear Logs", () =>
        {
            Logs.Clear();
            RefreshDisplay();
        });
    }

    private void SetLogLevel(Sauron.LogLevel level)
    {
        Sauron.DebugMessageLevel = level;

        // The enum is stored as its integer value under "SauronLogLevel", so the choice persists
        // in PlayerPrefs.
        PlayerPrefs.SetInt("SauronLogLevel", (int) level);
    }

    private void SetAnalyticsLogging(bool b)
    {
        AnalyticsLog.EchoMessagesToConsole = b;

        // Stored as 1 or 0 because PlayerPrefs has no boolean setter.
        PlayerPrefs.SetInt("EchoAnalyticsLogging", b?1:0);
    }

    #region Log Handling

    /// <summary>
    /// Static, like Logs and the handler, so capture keeps running after this screen is left, and a
    /// new instance's toggle shows the current state.
    /// </summary>
    private static bool ReadingLogs;
    private static string DisplayedLogs;
    /// <summary>
    /// Per instance, so each newly built Logging screen starts with stack traces off.
    /// </summary>
    private bool IncludeStackTrace;

    /// <summary>
    /// Keeps every captured message until Clear Logs empties it.
    /// </summary>
    private static List<LogMessage> Logs = new List<LogMessage>();

    private struct LogMessage
    {
        public readonly string Condition;
        public readonly string StackTrace;
        public readonly LogType LogType;

        private readonly string Format;

        public LogMessage(string condition, string stackTrace, LogType type)
        {
            this.Condition = condition;
            this.StackTrace = stackTrace;
            this.LogType = type;

            // For example, a Warning "low fps" becomes "<color=yellow>low fps</color>". Types not
            // listed, such as Log, use the text unchanged.
            switch(type)
            {
                default:
                    Format = "{0}";
                    break;
                case LogType.Warning:
                    Format = "<color=yellow>{0}</color>";
                    break;
                case LogType.Error:
                    Format = "Error: <color=red>{0}</color>";
                    break;
                case LogType.Exception:
                    Format = "Exception: <color=red>{0}</color>";
                    break;
                case LogType.Assert:
                    Format = "Assertion: <color=red>{0}</color>";
                    break;
            }
        }

        public string ToString(bool includeStackTrace)
        {
            if (includeStackTrace)
                return string.Format(this.Format, this.Condition) + "\n" + this.StackTrace;

            else
                return string.Format(this.Format, this.Condition);
        }
    }

    private void SetReadingLogs(bool newReadingLogs)
    {
        // Subscribes or unsubscribes only on an actual change, so the handler is never attached
        // twice or removed when absent.
        if (ReadingLogs != newReadingLogs)
        {
            ReadingLogs = newReadingLogs;

            if (ReadingLogs)
                Application.logMessageReceived += HandlelogMessageReceived;

            else
                Application.logMessageReceived -= HandlelogMessageReceived;
        }
    }

    private static void RefreshDisplay()
    {
        // Null marks the cached text as stale, and OnGUI rebuilds it on its next call.
        DisplayedLogs = null;
    }

    private static void HandlelogMessageReceived(string condition, string stackTrace, LogType type)
    {
        Logs.Add(new LogMessage(condition, stackTrace, type));

        RefreshDisplay();
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        if (DisplayedLogs == null)
        {
            // Messages are joined with a blank line between them, in the order they were received,
            // oldest first.
            DisplayedLogs = string.Join("\n\n", Logs.Select(l => l.ToString(IncludeStackTrace)).ToArray());
        }

        DesignConsoleTextControl.DisplayOnce(DisplayedLogs);
    }

    #endregion
}
