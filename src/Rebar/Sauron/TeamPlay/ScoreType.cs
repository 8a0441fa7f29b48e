namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// What a tournament's score measures, as the server encodes it.
	/// </summary>
	public enum ScoreType : byte
	{
		Points = 0,
		Time = 1
	}
}
