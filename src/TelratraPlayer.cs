/*
 * Reads a player's experience, level and per-trophy counts from profile data, giving 0 when a key
 * is absent.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

public static class TelratraPlayer
{
	public static int GetExperience(this Rebar.Sauron.TeamPlay.Player player)
	{
    return player.ProfileData.Get<int, string, object>("xp", 0);
  }

	public static int GetLevel(this Rebar.Sauron.TeamPlay.Player player)
	{
    return ExperienceManager.LevelForExperience(player.GetExperience());
  }

  public static int GetTrophyCount(this Rebar.Sauron.TeamPlay.Player player, int trophyID)
  {
    // Trophy counts are keyed by the trophy ID written as a string.
    var userTrophies = player.ProfileData.GetChildDictionary("trphy");
    return userTrophies.Get<int, string, object>(trophyID.ToString(), 0);
  }
}
