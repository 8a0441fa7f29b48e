namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Receives the response of a team-play call. A null response means the answer came from the
	/// cache without asking the server.
	/// </summary>
	public delegate void TeamPlayCallback(Response response);

	public delegate void TeamPlayCallback<T>(Response<T> response, T value);

	public delegate void TeamPlayCallback<T1, T2>(Response<T1, T2> response, T1 value1, T2 value2);
}
