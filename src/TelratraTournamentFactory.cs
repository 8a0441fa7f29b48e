/*
 * Makes the base tournament factory create a TelratraTournament for each new tournament ID.
 */
using Rebar.Sauron.TeamPlay;

public class TelratraTournamentFactory : TournamentFactory
{
	public TelratraTournamentFactory(TeamPlaySession session) : base(session)
	{
	}

	protected override Tournament CreateNew(long objectID)
	{
		return new TelratraTournament(base.Session, objectID);
	}
}
