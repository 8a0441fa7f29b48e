/*
 * Forwards leaderboard score submission and display to Play Games, doing nothing when the player
 * is not signed in.
 */
using Prime31;
using Rebar.Sauron;
using Rebar.Util;

public static class LeaderboardsManager
{
	public static void SubmitScore(string leaderboardID, long score)
	{
		if (GameServices.IsLoggedIn())
		{
			PlayGameServices.submitScore(leaderboardID, score, string.Empty);
		}
	}

	public static void ShowLeaderboards()
	{
		if (GameServices.IsLoggedIn())
		{
			PlayGameServices.showLeaderboards();
		}
	}
}
