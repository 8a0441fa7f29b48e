namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Tournament.State reports one of four bands of the server's raw state byte: NotStarted
	/// (below 80), Active (80-143), Completing (144-170) and Completed (171 and up). The raw states
	/// the server sends are the first value of each band: Initial, Started, Up (time is up, results
	/// are being made) and Finished.
	/// </summary>
	public enum TournamentState
	{
		Unknown = -1,
		NotStarted = 0,
		Active = 80,
		Completing = 144,
		Completed = 171,

		Initial = NotStarted,
		Started = Active,
		Up = Completing,
		Finished = Completed
	}
}
