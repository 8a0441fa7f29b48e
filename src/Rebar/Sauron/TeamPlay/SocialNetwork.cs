namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Networks a player can be known by. The values are the codes sent to the server; 0 ends a
	/// list there, so no network uses it.
	/// </summary>
	public enum SocialNetwork : byte
	{
		Facebook = 1,
		/// <summary>Also holds the game-services ID.</summary>
		GooglePlus = 2
	}
}
