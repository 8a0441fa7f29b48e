/*
 * Hands out tournaments by long ID and can enumerate tournaments, with an untyped fetch hint.
 */
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay
{
	public interface ITournamentFactory : ITeamPlayObjectFactory<long, Tournament, object>
	{
		Tournament GetCachedOrCreateNew(long tournamentID);

		IEnumerable<Tournament> CachedTournaments { get; }
	}
}
