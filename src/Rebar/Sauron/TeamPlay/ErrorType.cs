namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Kind of a team-play failure; server messages are mapped to these by Error.
	/// </summary>
	public enum ErrorType
	{
		NoError,
		/// <summary>Team play is switched off on this client (TeamPlaySession.Disabled).</summary>
		Disabled,
		/// <summary>The server could not be reached.</summary>
		NetworkError,
		/// <summary>The server failed while handling the call.</summary>
		ServerError,
		/// <summary>The reply could not be read.</summary>
		BadResponse,
		/// <summary>The server rejected the request as malformed or not allowed.</summary>
		BadRequest,
		DatabaseUnavailable,
		TeamPlayUnavailable,
		PlayerNotFound,
		PlayerAlreadyExists,
		DuplicateSocialNetworkID,
		TournamentsNotFound,
		TournamentClosed,
		TournamentFull,
		PlayerAlreadyInTournament
	}
}
