/*
 * Caches Tournament objects by tournament ID. A missing one is fetched by requesting tournaments
 * for that ID at the current date and then picking the one whose ID matches. CachedTournaments
 * exposes the tournaments currently held in the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public class TournamentFactory : CachingObjectFactory<long, Tournament, object>,
        ITeamPlayObjectFactory<long, Tournament, object>, ITournamentFactory
    {
        public TournamentFactory(TeamPlaySession session) : base(session, 50)
        {
        }

        protected override Tournament CreateNew(long objectID)
        {
            return new Tournament(Session, objectID);
        }

        protected override void Fetch(long objectID, DateTime timeRequirement, object fetchHint,
            TeamPlayCallback<Tournament> callback)
        {
            Session.GetTournaments(0, objectID, TimeUtil.CurrentDate, string.Empty,
                (response, tournamentSchedule, tournaments) =>
                {
                    if (callback != null)
                    {
                        Tournament tournament = null;

                        // If the reply lacks the requested ID or lists nothing, the callback gets
                        // null along with the response's headers, time and error.
                        if (tournaments != null)
                        {
                            foreach (Tournament t in tournaments)
                            {
                                if (t.TournamentID != objectID) continue;

                                tournament = t;
                                break;
                            }
                        }

                        Response<Tournament> r = new Response<Tournament>(tournament, response.Headers,
                            response.ResponseTime, response.Error);

                        callback(r, tournament);
                    }
                });
        }

        public IEnumerable<Tournament> CachedTournaments
        {
            // The projection is lazy, so it reads the cache when it is enumerated, not when the
            // property is read.
            get { return cache.Values.Select(cacheEntry => cacheEntry.Value); }
        }
    }
}
