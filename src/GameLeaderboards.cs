/*
 * Static holder of leaderboard ID strings; because they are const, each value is compiled into
 * calling code, so changing one requires rebuilding its callers.
 */
using UnityEngine;

public static class GameLeaderboards {

	public const string Streak = "LEADERBOARD_ID_STREAK";
	public const string SingleShot = "LEADERBOARD_ID_SINGLE_SHOT";
	public const string GameTotal = "LEADERBOARD_ID_GAME_TOTAL";
	public const string GamesWon = "LEADERBOARD_ID_GAMES_WON";
	public const string TargetsBroken = "LEADERBOARD_ID_TARGETS_BROKEN";
	public const string StanleyCupsWon = "LEADERBOARD_ID_CUPS_WON";
	public const string SeasonsCompleted = "LEADERBOARD_ID_SEASONS_COMPLETED";
}
