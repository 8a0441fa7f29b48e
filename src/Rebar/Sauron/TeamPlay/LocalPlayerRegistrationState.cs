namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Where the local player stands with the server. A new local player starts at NoPlayer, until
	/// a login or registration check answers.
	/// </summary>
	public enum LocalPlayerRegistrationState
	{
		/// <summary>Not logged in yet.</summary>
		NoPlayer,
		/// <summary>The server could not tell.</summary>
		Unknown,
		/// <summary>The player has to register before playing.</summary>
		NeedsRegistration,
		/// <summary>The server does not know the player key; Register creates the player.</summary>
		NewPlayer,
		/// <summary>Registered and logged in.</summary>
		ExistingPlayer
	}
}
