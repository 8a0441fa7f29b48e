/*
 * Schedules the game's local notifications while it is in the background and clears them when it
 * returns. Initialization clears any pending ones; pause and shutdown then run
 * ScheduleLocalNotifications, and resume cancels everything again. That entry point loads the
 * current save into a static field that the category helpers read, and it picks categories by
 * whether the tutorial was played. Every candidate time goes through ScheduleNotification. There,
 * a test mode compresses days into seconds, times outside 9 AM–9 PM move to the evening or the
 * next morning with random minutes, and past times are dropped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

public class TelratraLocalNotifications : MonoBehaviour
{
	/// <summary>
	/// Hour-of-day bounds compared with TimeOfDay.TotalHours; exactly 21.0 or 9.0 counts as inside
	/// the allowed window.
	/// </summary>
	private const double NinePM = 21.0;
	private const double NineAM = 9.0;

	/// <summary>
	/// Key under which each notification's UserInfo carries its category ID.
	/// </summary>
	private const string LocalNotificationTypeKey = "type";
	private const string PlayerPrefsScheduledCountKey = "TelratraLocalNotificationsScheduledOfType";

	public const int NumberOfLocalNotificationTypes = 7;

    private const string NeverPlayedNotificationID = "neverPlayed";
    private const string BasicNotificationID = "basic";
    private const string DailySmashNotificationID = "dailySmash";
    private const string TeamPlayNotificationID = "teamplay";
    private const string DateSpeceficNotificationID = "dateSpecefic";

    /// <summary>
    /// Set only for the duration of ScheduleLocalNotifications and reset to null afterwards; the
    /// Schedule* helpers dereference it without checks, so they must run only inside that call.
    /// </summary>
    private static SaveGame SaveGame;

    /// <summary>
    /// Message text maps to day offsets from the moment of scheduling, and each offset yields a
    /// separate notification. Keys must be unique, since a duplicate makes the initializer throw
    /// when the type is first used.
    /// </summary>
    private static readonly Dictionary<string, int[]> NeverPlayedNotifications = new Dictionary<string, int[]>{
        {"Play your first game!", new int[]{ 3, 33, 63, 103, 203 }},
        {"Suit up and play some PRITANEX Hockey Target Smash!", new int[]{ 5, 35, 65, 105, 205 }},
        {"Weather Forecast:❄ ❄ ❄ Great for hockey!", new int[]{ 7, 37, 67, 107, 207 }},
        {"Be an PRITANEX star! Smash your way to a Stanley Cup!", new int[]{ 12, 42, 72, 112, 212 }},
        {"❄  ❄ BLIZZARD WARNING! ❄ ❄ Great for some hockey!", new int[]{ 21, 33, 63, 103, 203 }},
        {"Don't forfeit the big game! ☹", new int[]{ 28, 58, 88, 128, 228 }},
        {"Hello... Is it PRITANEX Hockey Target Smash you're looking for? ", new int[]{ 44 }}
    };
    private static readonly Dictionary<string, int[]> BasicNotifications = new Dictionary<string, int[]>{
        {"Suit up and play some PRITANEX Hockey Target Smash!", new int[]{ 5, 35, 65, 105, 205 }},
        {"Weather Forecast:❄ ❄ ❄ Great for hockey!", new int[]{ 7, 37, 67, 107, 207 }},
        {"Smash your way to a Stanley Cup!", new int[]{ 12, 42, 72, 112, 212 }},
        {"Hello... Is it PRITANEX Hockey Target Smash you're looking for? ", new int[]{ 21, 51, 81, 121, 221 }},
        {"Don't forfeit the big game! ☹\uFE0F", new int[]{ 28, 58, 88, 128, 228 }},
        {"Puck SMAAAASH!", new int[]{ 100 }}
    };

    /// <summary>
    /// Fixed calendar days at local midnight; ScheduleDateSpeceficNotifications adds an evening
    /// time to each, and days already past are dropped by ScheduleNotification.
    /// </summary>
    private static readonly Dictionary<string, DateTime> DateSpeceficNotifications = new Dictionary<string, DateTime>
    {
        {"The PRITANEX Stanley Cup® Playoffs have begun! Win your own Stanley Cup®!", new DateTime(2016, 4, 13, 0, 0, 0, DateTimeKind.Local)},
        {"Want to smash things? Play PRITANEX Hockey Target Smash!", new DateTime(2016, 4, 15, 0, 0, 0, DateTimeKind.Local)},
        {"The PRITANEX Stanley Cup® Playoffs are in full swing!! Win your own Stanley Cup®!", new DateTime(2016, 4, 30, 0, 0, 0, DateTimeKind.Local)},
        {"The PRITANEX Stanley Cup® starts today!! Win your own Stanley Cup®!", new DateTime(2016, 6, 1, 0, 0, 0, DateTimeKind.Local)},
        {"Game 2 of the PRITANEX Stanley Cup® starts today!! Win your own Stanley Cup®!", new DateTime(2016, 6, 4, 0, 0, 0, DateTimeKind.Local)},
        {"Game 3 of the PRITANEX Stanley Cup® starts today!! Win your own Stanley Cup®!", new DateTime(2016, 6, 6, 0, 0, 0, DateTimeKind.Local)},
        {"Game 4 of the PRITANEX Stanley Cup® starts today!! Win your own Stanley Cup®!", new DateTime(2016, 6, 8, 0, 0, 0, DateTimeKind.Local)},
        {"The World Cup of Hockey starts today! Play PRITANEX Hockey Target Smash today!", new DateTime(2016, 9, 17, 0, 0, 0, DateTimeKind.Local)},
        {"The World Cup of Hockey continues! Play PRITANEX Hockey Target Smash today!", new DateTime(2016, 9, 19, 0, 0, 0, DateTimeKind.Local)},
        {"The World Cup of Hockey continues! Play PRITANEX Hockey Target Smash!", new DateTime(2016, 9, 20, 0, 0, 0, DateTimeKind.Local)},
        {"The World Cup of Hockey continues! Play PRITANEX Hockey Target Smash today!!!", new DateTime(2016, 9, 21, 0, 0, 0, DateTimeKind.Local)},
        {"The World Cup of Hockey continues! Play PRITANEX Hockey Target Smash today!!", new DateTime(2016, 9, 22, 0, 0, 0, DateTimeKind.Local)}
    };

    private void DoInitialization()
    {
        // Clears anything left from a previous background period as soon as initialization runs,
        // matching what resume does.
        CancelLocalNotifications();

        Aragog.Instance.OnPause += ScheduleLocalNotifications;
        Aragog.Instance.OnShutdown += ScheduleLocalNotifications;
        Aragog.Instance.OnResume += CancelLocalNotifications;
    }

    private static void CancelLocalNotifications()
    {
        LocalNotificationManager.ClearLocalNotifications();
        LocalNotificationManager.CancelAllLocalNotifications();
    }

    private static void ScheduleLocalNotifications()
    {
        SaveGame = TelratraSaveManager.Instance.CurrentSaveGame;
        if(SaveGame != null)
        {
            if (SaveGame.PreferencesData.PlayedTutorial)
            {
                ScheduleBasicNotifications();
                ScheduleDailySmashNotifications();
                ScheduleChristmasNotification();
                ScheduleDateSpeceficNotifications();
            }
            else
            {
                ScheduleNeverPlayedNotifications();
            }

            // Tournament reminders are scheduled whether or not the tutorial was played.
            ScheduleTournamentReminderNotifications();
        }
        SaveGame = null;
    }

    private static void ScheduleNeverPlayedNotifications()
    {
        ScheduleDictionaryBasedNotifications(NeverPlayedNotifications, "Don't forget about PRITANEX Smash!", NeverPlayedNotificationID);
    }

    private static void ScheduleBasicNotifications()
    {
        // Game Management Handling
        if (SaveGame.Stats.Data.CurrentLosingGameStreak > 0)
        {
            // A losing streak takes precedence over a winning one. The next opponent comes from
            // using the season's series number as an index into AllGames, and the fire time is
            // midnight three days out plus RandomTimeSpan, between 19:55:00 and 19:58:58.
            int currentSeriesNumber = SaveGame.GameData.Season.SeriesNumber;
            Team nextOpponent = SeasonManager.GetSeason(SaveGame).AllGames[currentSeriesNumber];
            ScheduleNotification(DateTime.Now.Date.AddDays(3).Add(RandomTimeSpan()), "PRITANEX Hockey Target Smash", "Hustle! Hit! Never Quit! Don’t let the " + nextOpponent.TeamName + " beat you!!", BasicNotificationID);

        }
        else if (SaveGame.Stats.Data.CurrentWinningGameStreak > 0)
        {
            int currentSeriesNumber = SaveGame.GameData.Season.SeriesNumber;
            Team nextOpponent = SeasonManager.GetSeason(SaveGame).AllGames[currentSeriesNumber];
            ScheduleNotification(DateTime.Now.Date.AddDays(3).Add(RandomTimeSpan()), "PRITANEX Hockey Target Smash", "Hustle! Hit! Never Quit! Don’t forfeit your next game against the " + nextOpponent.TeamName + " !", BasicNotificationID);
        }

        // Absolute handling
        ScheduleNotification(DateTime.Now.AddHours(36), "PRITANEX Hockey Target Smash", "How much longer can you stand to delay your triumphant return?", BasicNotificationID);

        // Gameplay configuration handling
        ScheduleDictionaryBasedNotifications(BasicNotifications, "PRITANEX Hockey Target Smash", BasicNotificationID);
    }

    private static void ScheduleDailySmashNotifications()
    {
        DateTime smashResetTime = SaveGame.GameData.DailySmash.ResetTime;

        // A reset year below this cutoff is treated as Daily Smash never having run, giving one
        // notification at 19:58 two days from now.
        if (smashResetTime.Year < 1970)
        {
            ScheduleNotification(DateTime.Now.AddDays(2).Date.Add(new TimeSpan(19, 58, 0)), "Earn Prizes in Daily Smash!!", "Play the Daily Smash daily bonus game in PRITANEX Target Smash to win free stuff!", DailySmashNotificationID);
        }
        else if (DateTime.Now < SaveGame.GameData.DailySmash.ResetTime)
        {
            // Only reached while the upcoming reset is still ahead; once it has passed, this
            // category schedules nothing. The reminders target the reset one day later. Example:
            // reset 10:00 becomes 10:00 next day, so nine and three hours before are 01:00 and
            // 07:00, both before 9 AM, and ScheduleNotification moves both to 09:01–09:02 the
            // following day.
            smashResetTime = smashResetTime.AddDays(1);
            DateTime nineHoursBeforeReset = smashResetTime.AddHours(-9);
            DateTime threeHoursBeforeReset = smashResetTime.AddHours(-3);
            // TOMORROW: the day after
            DateTime random0 = smashResetTime.AddDays(1).Date.Add(RandomTimeSpan());
            DateTime random1 = smashResetTime.AddDays(3).Date.Add(RandomTimeSpan());
            // Follow-ups land one, three and six days after the shifted reset, each at a random
            // evening time.
            DateTime random2 = smashResetTime.AddDays(6).Date.Add(RandomTimeSpan());

            ScheduleNotification(nineHoursBeforeReset, "Earn Prizes in Daily Smash!!", "Don't break your streak! Play the Daily Smash game to keep your streak going and earn better prizes!", DailySmashNotificationID);
			ScheduleNotification(threeHoursBeforeReset, "Earn Prizes in Daily Smash!!", "Oh no! Your Daily Smash streak is about to expire! Hurry! Keep your streak alive!", DailySmashNotificationID);
            ScheduleNotification(random0, "Earn Prizes in Daily Smash!!", "Bring your Daily Smash streak back to life!", DailySmashNotificationID);
            ScheduleNotification(random1, "Earn Prizes in Daily Smash!!", "Keep playing the Daily Smash bonus game in PRITANEX Hockey Target Smash and keep winning free stuff!", DailySmashNotificationID);
            ScheduleNotification(random2, "Earn Prizes in Daily Smash!!", "Smash stuff, get stuff. That simple. Daily Smash in PRITANEX Hockey Target Smash. ", DailySmashNotificationID);
        }
    }

    private static void ScheduleChristmasNotification()
    {
        DateTime now = DateTime.Now;
        // Midnight of a fixed day in the current year. Midnight is before 9 AM, so
        // ScheduleNotification moves it to 09:01–09:02 the next morning, and once that moment has
        // passed this year nothing is scheduled.
        DateTime notifyTime = new DateTime(now.Year, 12, 24, 0, 0, 0, DateTimeKind.Local);
        ScheduleNotification(notifyTime, "PRITANEX Hockey Target Smash", "❄ Dreaming of a White Christmas? The ice is cold in PRITANEX Hockey Target Smash! ❄", DateSpeceficNotificationID);
    }

    private static void ScheduleDateSpeceficNotifications()
    {
        foreach (KeyValuePair<string, DateTime> pair in DateSpeceficNotifications)
        {
            string key = pair.Key;
            DateTime dt = pair.Value;
            // Adds the 19:55–19:58 evening slot to each fixed day; entries whose result is not in
            // the future are skipped in ScheduleNotification.
            dt = dt.Add(RandomTimeSpan());
            ScheduleNotification(dt, "PRITANEX Hockey Target Smash", key, DateSpeceficNotificationID);
        }
    }

    private static void ScheduleDictionaryBasedNotifications(Dictionary<string, int[]> notifications, string title, string id)
    {
        foreach (KeyValuePair<string, int[]> pair in notifications)
        {
            string key = pair.Key;
            int[] daysToSchedule = pair.Value;

            foreach (int i in daysToSchedule)
            {
                // Offsets are added to the current moment, so the time of day is kept: scheduling
                // at 23:30 with offset 3 targets 23:30 three days later, which
                // ScheduleNotification pulls back to 20:47–20:52 that day.
                ScheduleNotification(DateTime.Now.AddDays(i), title, key, id);
            }
        }
    }

    private static void ScheduleTournamentReminderNotifications()
    {
        DateTime now = DateTime.Now;
        foreach (long knownTournamentID in SaveGame.GameData.TeamPlay.KnownTournaments)
        {
            // Only tournaments the player asked to be reminded about, and only if their start,
            // converted to local time, is still ahead.
            if (SaveGame.GameData.TeamPlay.GetWantsReminder(knownTournamentID))
            {
                Rebar.Sauron.TeamPlay.Tournament reminderTourney = SaveGame.TeamPlay.Session.TournamentFactory.GetCached(knownTournamentID);

                DateTime reminderTime = reminderTourney.StartDate.ToLocalTime();
                if (reminderTime > now)
                {
                    ScheduleNotification(reminderTime, "Tournament Starting!", "A tournament you requested reminder for is now starting!", TeamPlayNotificationID);
                }
            }
        }
    }

    // For pre-specified time notifications
    private static void ScheduleNotification(DateTime fireDate, string title, string body, string id)
    {
        // Converting specified date to local time for user
        DateTime scheduledFireDate = fireDate.ToLocalTime();

        DateTime workingDate = DateTime.Now;
        // Test mode maps each day of delay to one second, so a target three days away fires about
        // three seconds from now. The window adjustment below still applies: late at night such a
        // time moves to that evening's 20:47–20:52 slot, which is already past, and is dropped.
        if (GameplayConfigurationConstants.Instance.NotificationsImmediate)
        {
            TimeSpan offset = fireDate - workingDate;
            DateTime immediateTime = workingDate.AddSeconds(offset.TotalDays);
            scheduledFireDate = immediateTime.ToLocalTime();
        }

        TimeSpan timeOfDay = scheduledFireDate.TimeOfDay;

        // Late times move back to 20:47–20:52 on the same day. Early ones, including just after
        // midnight, move to 09:01–09:02 on the following day, so 01:00 on one day becomes 09:0x
        // the next. Random.Range with ints excludes its upper bound, so seconds run 0–58.
        if (timeOfDay.TotalHours > NinePM || timeOfDay.TotalHours < NineAM)
        {
            if (timeOfDay.TotalHours > NinePM)
            {
                scheduledFireDate = new DateTime(scheduledFireDate.Year, scheduledFireDate.Month, scheduledFireDate.Day, 20, UnityEngine.Random.Range(47, 53), UnityEngine.Random.Range(0, 59));
            }
            else
            {
                DateTime moved = scheduledFireDate.AddDays(1);
                scheduledFireDate = new DateTime(moved.Year, moved.Month, moved.Day, 9, UnityEngine.Random.Range(1, 3), UnityEngine.Random.Range(0, 59));
            }
        }

        // Anything not strictly after the current moment is dropped silently, including
        // late-evening times pulled back before now.
        if (scheduledFireDate > workingDate)
        {
            Rebar.Util.LocalNotification note = new Rebar.Util.LocalNotification
            {
                FireDate = scheduledFireDate,
                Title = title,
                Action = "Play Now!",
                Body = body,
                UserInfo = new Dictionary<string, string>{ {LocalNotificationTypeKey, id } }
            };

            LocalNotificationManager.ScheduleLocalNotification(note);
        }
    }

    // If we want it to be randomized in the evening hours
    private static TimeSpan RandomTimeSpan() { return new TimeSpan(19, UnityEngine.Random.Range(55, 59), UnityEngine.Random.Range(0, 59)); }

    // Returns the next day with the specified day of the week
    // This definitely doesn't account for daylight saving time for dates returned which + time it would set notification times
    // outside of intended range. To account for this do a time check/change when actually making notifications.
    private static DateTime NearestDayOfWeek(DayOfWeek day)
    {
        DateTime now = DateTime.Today;
        int distance = ((int)day - (int)now.DayOfWeek + 7) % 7;
        return now.AddDays(distance);
    }
}
