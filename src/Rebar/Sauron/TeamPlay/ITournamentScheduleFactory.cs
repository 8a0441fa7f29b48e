/*
 * Hands out tournament schedules by long ID and can enumerate schedules; its fetch hint is an
 * untyped object.
 */
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay
{
	public interface ITournamentScheduleFactory : ITeamPlayObjectFactory<long, TournamentSchedule, object>
	{
		TournamentSchedule GetCachedOrCreateNew(long tournamentScheduleID);

		IEnumerable<TournamentSchedule> AllTournamentSchedules { get; }
	}
}
