/*
 * Caches tournament schedules by schedule ID and refreshes one by requesting its tournaments since
 * the cached copy's LastUpdate. AllTournamentSchedules exposes every cached schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Sauron.TeamPlay
{
    public class TournamentScheduleFactory : CachingObjectFactory<long, TournamentSchedule, object>,
        ITeamPlayObjectFactory<long, TournamentSchedule, object>, ITournamentScheduleFactory
    {
        public TournamentScheduleFactory(TeamPlaySession session) : base(session, Int32.MaxValue - 1)
        {
        }

        protected override TournamentSchedule CreateNew(long objectID)
        {
            return new TournamentSchedule(Session, objectID);
        }

        protected override void Fetch(long objectID, DateTime timeRequirement, object fetchHint,
            TeamPlayCallback<TournamentSchedule> callback)
        {
            // fetch schedule with tournaments after schedule last updated
            TournamentSchedule ts = GetCached(objectID);

            // With nothing cached, DateTime.MinValue is sent, so a first fetch has no lower time
            // bound.
            DateTime last = (ts == null ? DateTime.MinValue : ts.LastUpdate);

            Session.GetTournaments(objectID, 0, last, string.Empty,
                (result, schedule, tournaments) =>
                {
                    if (callback != null)
                    {
                        // Passes the returned schedule to the callback as both the response value
                        // and the second argument, even when it is null.
                        Response<TournamentSchedule> response = new Response<TournamentSchedule>(schedule,
                            result.Headers, result.ResponseTime, result.Error);

                        callback(response, schedule);
                    }
                });
        }

        public IEnumerable<TournamentSchedule> AllTournamentSchedules
        {
            // Deferred like any Select, so it reflects the cache at enumeration time.
            get { return cache.Values.Select(cacheEntry => cacheEntry.Value); }
        }
    }
}
