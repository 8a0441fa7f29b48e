/*
 * Caches leaderboard score lists, keyed by schedule, tournament, clan and a friends flag. A fetch
 * first loads the tournament schedule through the session's schedule factory. It then asks the
 * session for rankings at that schedule's LastUpdate and adapts the first returned list into the
 * typed result. The leaderboard kind is chosen from the score type and the key, and cached lists
 * can be dropped per tournament or for every friends board.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// Value key for the score-list cache: two identifiers are equal only when all four fields
    /// match, and GetHashCode mixes the same four fields so that equal keys hash alike.
    /// </summary>
    internal struct ScoreListIdentifier
    {
        public readonly long ScheduleID;
        public readonly long TournamentID;
        public readonly UInt64 ClanID;
        public readonly bool Friends;
        
        public ScoreListIdentifier(long scheduleID, long tournamentID, UInt64 clanID, bool friends)
        {
            ScheduleID = scheduleID;
            TournamentID = tournamentID;
            ClanID = clanID;
            Friends = friends;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            // Boxed values of any other type are never equal.
            if (!(obj is ScoreListIdentifier))
            {
                return false;
            }
            
            ScoreListIdentifier o = (ScoreListIdentifier)obj;
            
            return ScheduleID == o.ScheduleID &&
                   TournamentID == o.TournamentID &&
                   ClanID == o.ClanID &&
                   Friends == o.Friends;
        }
        
        public bool Equals(ScoreListIdentifier other)
        {
            return ScheduleID == other.ScheduleID &&
                   TournamentID == other.TournamentID &&
                   ClanID == other.ClanID &&
                   Friends == other.Friends;
        }
        
        public override int GetHashCode()
        {
            // The multiplications wrap silently. For ScheduleID 1 with the other fields zero, val
            // is 2738901047; its low 32 bits cast to int give -1556066249, and its high 32 bits
            // are 0.
            UInt64 val = unchecked((ulong)(ScheduleID * 2738901047) + (ulong)(TournamentID * 3105397248) + ClanID);
            
            // Because + binds tighter than ^, the Friends constant is added to the high half
            // before that half is XORed with the low half.
            return unchecked((int)val ^ (int)(val >> 32) + (Friends ? 321669381 : 0));
        }

        public static bool operator == (ScoreListIdentifier a, ScoreListIdentifier b)
        {
            return a.ScheduleID == b.ScheduleID &&
                   a.TournamentID == b.TournamentID &&
                   a.ClanID == b.ClanID &&
                   a.Friends == b.Friends;
        }
        
        public static bool operator != (ScoreListIdentifier a, ScoreListIdentifier b)
        {
            return !(a == b);
        }
    }
    
    internal class ScoreListFactory<T> : CachingObjectFactory<ScoreListIdentifier, ScoreList<T>, object>
        where T : Score
    {
        public ScoreListFactory(TeamPlaySession session) : base(session, 10)
        {   
        }
        
        /// <summary>
        /// Does not pass the key to the new list.
        /// </summary>
        protected override ScoreList<T> CreateNew(ScoreListIdentifier objectID)
        {
            return new ScoreList<T>(Session);
        }
        
        public void InvalidateTournament(long tournamentID)
        {
            // Copies the matching keys with ToArray first, so the loop is not enumerating
            // cache.Keys while Invalidate runs.
            foreach (ScoreListIdentifier id in cache.Keys.Where(id => id.TournamentID == tournamentID).ToArray())
            {
                Invalidate(id);
            }
        }
        
        public void InvalidateFriends()
        {
            foreach (ScoreListIdentifier id in cache.Keys.Where(id => id.Friends).ToArray())
            {
                Invalidate(id);
            }
        }
        
        protected override void Fetch(ScoreListIdentifier objectID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<ScoreList<T>> callback)
        {
            Session.TournamentScheduleFactory.Get(objectID.ScheduleID, timeRequirement, null, (Response<TournamentSchedule> response, TournamentSchedule schedule) => {
                
                // A failed schedule load ends the fetch: its headers, time and error are passed on
                // with a null list.
                if (schedule == null)
                {
                    if (callback != null)
                    {
                        Response<ScoreList<T>> r = new Response<ScoreList<T>>(null, response.Headers, response.ResponseTime, response.Error);
                        callback(r, null);
                    }
                    return;
                }
                
                TeamPlayCallback<ScoreList[]> cb = (Response<ScoreList[]> arrayResponse, ScoreList[] scoreLists) => {
                    if (callback != null)
                    {
                        ScoreList<T> scoreList = null;
                        
                        // Uses only the first returned list; a missing list or one of another type
                        // gives null alongside the response's error.
                        if (scoreLists != null && scoreLists.Length > 0)
                        {
                            scoreList = scoreLists[0] as ScoreList<T>;
                        }
                        
                        Response<ScoreList<T>> r = new Response<ScoreList<T>>(scoreList, arrayResponse.Headers, arrayResponse.ResponseTime, arrayResponse.Error);
                        callback(r, scoreList);
                    }
                };
                
                if (typeof(T) == typeof(PlayerScore))
                {
                    LeaderboardType type;
                    
                    // Friends takes priority over ClanID. With Friends false, ClanID 0 gives
                    // OverallMVPs and ClanID 42 gives ClanMVPs; with Friends true the result is
                    // FriendMVPs for any clan.
                    if (objectID.Friends)
                    {
                        type = LeaderboardType.FriendMVPs;
                    }
                    else if (objectID.ClanID == 0)
                    {
                        type = LeaderboardType.OverallMVPs;
                    }
                    else
                    {
                        type = LeaderboardType.ClanMVPs;
                    }

                    Session.GetRankings(string.Empty, objectID.ClanID, objectID.ScheduleID, schedule.LastUpdate, objectID.TournamentID, 1, type, cb);
                }
                else if (typeof(T) == typeof(ClanScore))
                {
                    // Requests clan rankings with clan 0 whatever ClanID the key holds.
                    Session.GetRankings(string.Empty, 0, objectID.ScheduleID, schedule.LastUpdate, objectID.TournamentID, 1, LeaderboardType.ClanRankings, cb);
                }
                else
                {
                    // Any other score type only logs this error; no rankings request is sent.
                    Debug.LogError("Unsupported score type: " + typeof(T));
                }
            });
        }
    }
}
