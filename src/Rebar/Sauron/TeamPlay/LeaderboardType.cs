using System;

namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Leaderboards of a tournament; combined as flags when asking the server for rankings.
	/// </summary>
	[Flags]
	public enum LeaderboardType
	{
		ClanRankings = 1,
		OverallMVPs = 2,
		ClanMVPs = 4,
		FriendMVPs = 8
	}
}
