using Rebar.Sauron.TeamPlay;

/// <summary>
/// Describes one screen in the team-play content area. PlayerID is 0 when no player is given.
/// </summary>
public class TeamPlayContentScreen
{
	public enum Type
	{
		MyProfile,
		TeamRankings,
		LeagueMVPs,
		Profile
	}
	public Type ContentType { get; private set; }
	// For the Profile screen; this is the player to show.
	public ulong PlayerID { get; private set; }
	public TeamPlayContentScreen(Type contentType, Player player)
	{
		ContentType = contentType;
		PlayerID = player == null ? 0UL : player.PlayerID;
	}
}
