using System;
using System.Globalization;
using Rebar.Util;

/// <summary>
/// Text forms of times, countdowns, ranks and data sizes shown in the game.
/// </summary>
public static class StringFormatting
{
	private static readonly string[] DataUnits = { "B", "KB", "MB", "GB", "TB" };

	/// <summary>
	/// The largest unit (bytes, KB, MB, ... in steps of 1024) that bytes reaches, and how many
	/// bytes it holds. For example, 5,242,880 gives "MB" with 1,048,576.
	/// </summary>
	public static string GetDataUnit(long bytes, out long bytesPerUnit)
	{
		int unit = 0;
		bytesPerUnit = 1;
		while (unit < DataUnits.Length - 1 && Math.Abs(bytes) >= bytesPerUnit * 1024)
		{
			bytesPerUnit *= 1024;
			unit++;
		}
		return DataUnits[unit];
	}

	/// <summary>Minutes and seconds as "m:ss", with hours "h:mm:ss". For example, 75 gives "1:15".</summary>
	public static string FormatTime(int seconds)
	{
		string sign = seconds < 0 ? "-" : string.Empty;
		seconds = Math.Abs(seconds);
		if (seconds >= CommonTimes.SecondsPerHour)
			return string.Format("{0}{1}:{2:D2}:{3:D2}", sign, seconds / CommonTimes.SecondsPerHour, seconds / 60 % 60, seconds % 60);
		return string.Format("{0}{1}:{2:D2}", sign, seconds / 60, seconds % 60);
	}

	/// <summary>Formats whole minutes as {0} and the remaining seconds as {1}; negative counts as 0.</summary>
	public static string FormatTime(string format, int seconds)
	{
		seconds = Math.Max(0, seconds);
		return string.Format(format, seconds / 60, seconds % 60);
	}

	/// <summary>A total play time as "h:mm:ss", hours not limited. For example, 3725 gives "1:02:05".</summary>
	public static string FormatTotalPlayTime(int seconds)
	{
		seconds = Math.Max(0, seconds);
		return string.Format("{0}:{1:D2}:{2:D2}", seconds / CommonTimes.SecondsPerHour, seconds / 60 % 60, seconds % 60);
	}

	/// <summary>The number with its English ordinal suffix: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st.</summary>
	public static string GetOrdinal(int number)
	{
		int lastTwo = Math.Abs(number) % 100;
		string suffix = "th";
		if (lastTwo < 11 || lastTwo > 13)
		{
			switch (lastTwo % 10)
			{
				case 1: suffix = "st"; break;
				case 2: suffix = "nd"; break;
				case 3: suffix = "rd"; break;
			}
		}
		return number + suffix;
	}

	/// <summary>Whole seconds from the best guess of now until the time (seconds since 1970); 0 once it has passed.</summary>
	public static long SecondsUntilTimestamp(long secondsSince1970)
	{
		long now = (long)Math.Floor(TimeUtil.ToSecondsSince1970(TimeUtil.BestGuessCurrentDateTime));
		return Math.Max(0, secondsSince1970 - now);
	}

	/// <summary>
	/// The time left until the moment (seconds since 1970): "hh:mm:ss", or "Nd hh:mm:ss" from a
	/// day on (without ":ss" unless includeSeconds). Once it has passed, zeroValueText if given.
	/// Without server time the clock cannot be trusted for a countdown, so the moment itself is
	/// given as a local date and time instead, such as "Mar 5 7:30 PM".
	/// </summary>
	public static string FormatCountdown(long secondsSince1970, bool includeSeconds, string zeroValueText = null)
	{
		long seconds = SecondsUntilTimestamp(secondsSince1970);
		if (seconds <= 0 && zeroValueText != null)
			return zeroValueText;
		if (!TimeUtil.HasServerTime)
		{
			DateTime local = TimeUtil.ConvertSecondsSince1970ToDateTime(secondsSince1970).ToLocalTime();
			return local.ToString("MMM d h:mm tt", CultureInfo.InvariantCulture);
		}
		long days = seconds / CommonTimes.SecondsPerDay;
		string clock = string.Format("{0:D2}:{1:D2}", seconds / CommonTimes.SecondsPerHour % 24, seconds / 60 % 60);
		if (includeSeconds)
			clock += string.Format(":{0:D2}", seconds % 60);
		return days > 0 ? days + "d " + clock : clock;
	}
}
