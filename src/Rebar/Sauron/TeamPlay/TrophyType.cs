namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Trophies a tournament awards, by the server's codes (0 ends the list).
	/// </summary>
	public enum TrophyType : byte
	{
		ClanWin = 1,
		OverallMVP = 2,
		ClanMVP = 3
	}
}
