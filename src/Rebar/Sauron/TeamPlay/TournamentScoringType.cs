namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// How a tournament counts the scores a player submits; the values are the server's codes.
	/// </summary>
	public enum TournamentScoringType : byte
	{
		/// <summary>Every numbered score counts.</summary>
		TotalScore = 0,
		/// <summary>The best score of a play session counts.</summary>
		SessionBest = 1,
		/// <summary>The best score of each day counts.</summary>
		DailyBest = 2,
		/// <summary>Only the best score of the tournament counts.</summary>
		OverallBest = 3
	}
}
