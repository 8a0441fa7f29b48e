/*
 * Carries the tournament schedule and tournament IDs sent with a player-profile fetch; the default
 * value leaves both zero.
 */
namespace Rebar.Sauron.TeamPlay
{
    public struct PlayerFetchContext
    {
        public readonly long TournamentScheduleID;
        public readonly long TournamentID;
        
        public PlayerFetchContext(long scheduleID, long tournamentID)
        {
            TournamentScheduleID = scheduleID;
            TournamentID = tournamentID;
        }
    }
}
