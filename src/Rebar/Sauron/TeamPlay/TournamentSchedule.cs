using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// A tournament schedule is a collection of tournaments.
    /// </summary>
    public class TournamentSchedule : SessionObject
    {
        #region Internal Variables

        private string rawTournamentScheduleData;
        private Dictionary<string, object> parsedTournamentScheduleData;

        /// <summary>
        /// There are three slots: 0 for recent, 1 for current and 2 for upcoming. Each slot starts
        /// as null, meaning it has never been filled, which is different from an empty array.
        /// </summary>
        private Tournament[][] tournaments = new Tournament[3][];
        /// <summary>
        /// This records when the server last answered a recent-tournament check. It lets
        /// GetRecentTournaments treat the recent list as fresh even when no recent tournaments
        /// exist.
        /// </summary>
        private DateTime lastPreviousTournamentCheck = TeamPlaySession.NoTimeRequirement;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="session">The session that owns this object.</param>
        /// <param name="scheduleID">The ID that identifies this schedule.</param>
        public TournamentSchedule(TeamPlaySession session, long scheduleID)
            : base(session)
        {
            TournamentScheduleID = scheduleID;
        }

        #endregion

        #region Public Data

        /// <summary>
        /// The ID that identifies this particular schedule object.
        /// </summary>
        public long TournamentScheduleID { get; private set; }

        /// <summary>
        /// The raw tournament schedule data that was sent down from the server. 
        /// This is a JSON string defined by the game the tournament schedule belongs to.
        /// Note: You are able to override the tournament data property with a JSON string 
        /// from the server if it isn't what you are looking for. 
        /// </summary>
        public string RawTournamentScheduleData
        {
            get { return rawTournamentScheduleData; }
            internal set
            {
                parsedTournamentScheduleData = null;
                rawTournamentScheduleData = value;
            }
        }

        /// <summary>
        /// The raw tournament schedule data that was sent down from the server. 
        /// This is a list of properties defined by the game the tournament 
        /// schedule belongs to.
        /// Note: You are able to override the tournament data property with a 
        /// list of properties from the server if it isn't what you are looking for. 
        /// </summary>
        public Dictionary<string, object> TournamentScheduleData
        {
            get 
            {
                if(parsedTournamentScheduleData == null)
                {
                    JSONObject parsedTournamentSchedule = JSONObject.Parse(RawTournamentScheduleData);
                    if(parsedTournamentSchedule != null)
                    {
                        parsedTournamentScheduleData = parsedTournamentSchedule.ToDictionary();
                    }
                }
                return parsedTournamentScheduleData; 
            }
        }

        #endregion

        #region Tournaments

        private Tournament[] RecentTournaments
        {
            get { return tournaments[0]; }
            set { SetTournaments(0, value); }
        }

        private Tournament[] CurrentTournaments
        {
            get { return tournaments[1]; }
            set { SetTournaments(1, value); }
        }

        private Tournament[] UpcomingTournaments
        {
            get { return tournaments[2]; }
            set { SetTournaments(2, value); }
        }

        /// <summary>
        /// While a tournament is held in a slot, it is registered with the TournamentFactory by ID.
        /// The old array is released and the new one retained before the slot is replaced. When an
        /// array is replaced with null, every old entry is released.
        /// </summary>
        private void SetTournaments(int index, Tournament[] value)
        {
            Tournament[] oldValue = tournaments[index];
            if(oldValue != null){
                if(value != null){
                    // we have a new value
                    foreach(Tournament tournament in oldValue){
                        // Only tournaments missing from the new array and from the other slots
                        // are released; one moving to another slot stays retained.
                        if(Array.IndexOf(value, tournament) == -1 &&
                           !Array.Exists(tournaments, slot => slot != oldValue && slot != null && Array.IndexOf(slot, tournament) != -1)){
                            Session.TournamentFactory.Release(tournament.TournamentID);
                        }
                    }   
                }
                else{
                    // we don't have a new value
                    foreach(Tournament tournament in oldValue){
                        Session.TournamentFactory.Release(tournament.TournamentID);
                    }   
                }
            }
            if(value != null){
                if(oldValue != null){
                    foreach(Tournament tournament in value){
                        if(Array.IndexOf(oldValue, tournament) == -1){
                            Session.TournamentFactory.Retain(tournament.TournamentID, tournament);
                        }
                    }   
                }
                else{
                    foreach(Tournament tournament in value){
                        Session.TournamentFactory.Retain(tournament.TournamentID, tournament);
                    }
                }
            }

            tournaments[index] = value;
        }
        
        /// <summary>
        /// Gets the "recent" - completed - tournaments if desired.  Recent tournaments are already local, this call is
        /// provided for consistency sake.
        /// </summary>
        /// <param name="callback">The callback to notify when the recent tournaments are available.</param>
        public void GetRecentTournaments(TeamPlayCallback<Tournament[]> callback)
        {
            DateTime now = TimeUtil.BestGuessCurrentDateTime;

            // Normally recent data counts as fresh if it was checked within the last 7 days. If a
            // current tournament has ended, or an upcoming one has passed its end date, a fresh
            // check is forced right now.
            DateTime mostRecentOpportunity = now.AddDays(-7);

            if(TournamentEnded(now, CurrentTournaments) ||
               TournamentEnded(now, UpcomingTournaments)){
                mostRecentOpportunity = now;
            }
            GetRecentTournaments(mostRecentOpportunity, callback);
        }

        private bool TournamentEnded(DateTime when, Tournament[] tournaments)
        {
            if(tournaments != null)
            {
                foreach(Tournament tournament in tournaments)
                {
                    // One tournament ending before 'when' is enough to return true. A null array
                    // returns false.
                    if(tournament.EndDate < when){
                        return true;
                    }
                }
            }
            return false;
        }
        
        private bool TournamentStarted(DateTime when, Tournament[] tournaments)
        {
            if(tournaments != null)
            {
                foreach(Tournament tournament in tournaments)
                {
                    if(tournament.StartDate < when){
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// This returns the oldest LastUpdate in the array. It returns NoTimeRequirement when the
        /// array is null or empty, so an unfilled slot counts as stale.
        /// </summary>
        private DateTime GetLeastRecentUpdateTime(Tournament[] tournaments)
        {
            if(tournaments == null || tournaments.Length == 0){
                    return TeamPlaySession.NoTimeRequirement;
            }

            DateTime time = tournaments[0].LastUpdate;

            foreach(Tournament tournament in tournaments){
                if(tournament.LastUpdate < time){
                    time = tournament.LastUpdate;
                }
            }
            return time;
        }

        /// <summary>
        /// Gets the "recent" - completed - tournaments if desired.  Recent tournaments are already local, this call is
        /// provided for consistency sake.
        /// </summary>
        /// <param name="timeRequirement">The time requirement of the recent tournaments.</param>
        /// <param name="callback">The callback to notify when the recent tournaments are available.</param>
        public void GetRecentTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback)
        {
            DateTime leastRecentCache = GetLeastRecentUpdateTime(RecentTournaments);
            // The last successful server check counts as a cache refresh. Without this, an empty
            // recent list would trigger a request on every call.
            if(lastPreviousTournamentCheck > leastRecentCache){
                leastRecentCache = lastPreviousTournamentCheck;
            }
            if(leastRecentCache < timeRequirement)
            {
                // Tournament ID -1 with clan rankings only asks the server for this schedule's
                // past tournaments. The callback reads RecentTournaments after the reply has been
                // applied elsewhere.
                Session.GetRankings(string.Empty, 0, TournamentScheduleID, LastUpdate, -1, 1, LeaderboardType.ClanRankings, delegate(Response<ScoreList[]> response, ScoreList[] scoreLists) {
                    // A TournamentsNotFound error counts as a successful check, so an empty
                    // schedule is not requested again before timeRequirement.
                    if(response.Error == null || response.Error.Type == ErrorType.TournamentsNotFound){
                        lastPreviousTournamentCheck = response.ResponseTime;
                    }
                    if(callback != null){
                        callback(new Response<Tournament[]>(RecentTournaments, response.Headers, response.ResponseTime, response.Error), RecentTournaments);
                    }
                });
            }
            else if(callback != null)
            {
                callback(null, RecentTournaments);
            }
        }

        /// <summary>
        /// Gets the most recent tournaments if they are out of date or expired.
        /// </summary>
        /// <param name="callback">The callback to notify when the most recent tournament is complete or available.</param>
        public void GetCurrentTournaments(TeamPlayCallback<Tournament[]> callback = null)
        {
            GetCurrentTournaments(TimeUtil.BestGuessCurrentDateTime.AddHours(-1), callback);
        }

        /// <summary>
        /// Gets the most recent tournaments if they are out of date or expired.
        /// </summary>
        /// <param name="timeRequirement">The requirement for the current scheduled tournaments are kept.</param>
        /// <param name="callback">The callback to notify when the most recent tournament is complete or available.</param>
        public void GetCurrentTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback = null)
        {
            DateTime now = TimeUtil.BestGuessCurrentDateTime;
            // The server is asked again when the current list is empty and the schedule is older
            // than timeRequirement, when any current tournament has ended, or when any upcoming
            // tournament has started.
            if(((CurrentTournaments == null || CurrentTournaments.Length == 0) && LastUpdate < timeRequirement)
              || TournamentEnded(now, CurrentTournaments)
              || TournamentStarted(now, UpcomingTournaments))
            {
                Session.GetTournaments(TournamentScheduleID, 0, LastUpdate, string.Empty, delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule me, Tournament[] tournaments){
                    if(callback != null)
                    {
                        Response<Tournament[]> newResponse = new Response<Tournament[]>(CurrentTournaments, response.Headers, response.ResponseTime, response.Error);
                        callback(newResponse, CurrentTournaments);
                    }
                });
            }
            else if(callback != null)
            {
                callback(null, CurrentTournaments);
            }
        }

        /// <summary>
        /// Gets the upcoming tournaments if they are out of date or expired.
        /// </summary>
        /// <param name="callback">The callback to notify when the upcoming tournament is complete or available.</param>
        public void GetUpcomingTournaments(TeamPlayCallback<Tournament[]> callback)
        {
            // Upcoming tournaments accept data up to 4 hours old, while current tournaments accept
            // only 1 hour.
            GetUpcomingTournaments(TimeUtil.BestGuessCurrentDateTime.AddHours(-4), callback);
        }

        /// <summary>
        /// Gets the upcoming tournaments if they are out of date or expired.
        /// </summary>
        /// <param name="timeRequirement">The requirement for the current scheduled tournaments are kept.</param>
        /// <param name="callback">The callback to notify when the upcoming tournament is complete or available.</param>
        public void GetUpcomingTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback)
        {
            if(((UpcomingTournaments == null || UpcomingTournaments.Length == 0) && LastUpdate < timeRequirement)
              || TournamentStarted(TimeUtil.BestGuessCurrentDateTime, UpcomingTournaments))
            {
                Session.GetTournaments(TournamentScheduleID, 0, LastUpdate, string.Empty, delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule me, Tournament[] tournaments){
                    if(callback != null)
                    {
                        Response<Tournament[]> newResponse = new Response<Tournament[]>(UpcomingTournaments, response.Headers, response.ResponseTime, response.Error);
                        callback(newResponse, UpcomingTournaments);
                    }
                });
            }
            else if(callback != null)
            {
                callback(null, UpcomingTournaments);
            }
        }

        internal void UpdateTournaments(Tournament[] tournaments)
        {
            List<Tournament> recent = new List<Tournament>();
            List<Tournament> current = new List<Tournament>();
            List<Tournament> upcoming = new List<Tournament>();

            // Completing tournaments are not put into any list. The input array must not be null.
            foreach(Tournament tournament in tournaments){
                switch(tournament.State)
                {
                    case TournamentState.Completed:
                        recent.Add(tournament);
                        break;
                    case TournamentState.Active:
                        current.Add(tournament);
                        break;
                    case TournamentState.NotStarted:
                        upcoming.Add(tournament);
                        break;
                }
            }
            // The recent slot is replaced only when the reply has at least one completed
            // tournament. An empty reply keeps the earlier recent list.
            if(recent.Count > 0)
            {
                RecentTournaments = recent.ToArray();
            }

            DateTime now = TimeUtil.BestGuessCurrentDateTime;

            if(CurrentTournaments != null)
            {
                // Current tournaments that are missing from this reply are kept while their
                // EndDate is still in the future. Otherwise a partial reply would drop them.
                foreach(Tournament tournament in CurrentTournaments)
                {
                    if(!current.Contains(tournament) && tournament.EndDate > now){
                        current.Add(tournament);
                    }
                }
            }
            CurrentTournaments = current.ToArray();

            if(UpcomingTournaments != null)
            {
                foreach(Tournament tournament in UpcomingTournaments)
                {
                    // In the same way, cached upcoming tournaments are kept until their StartDate
                    // has passed.
                    if(!upcoming.Contains(tournament) && tournament.StartDate > now){
                        upcoming.Add(tournament);
                    }
                }
            }
            UpcomingTournaments = upcoming.ToArray();
        }
        #endregion

        #region Session API

        /// <summary>
        /// Refreshes this schedule.
        /// </summary>
        /// <param name="callback">The callback to speak with once the refresh is complete.</param>
        public void Refresh(string actionRequirement, TeamPlayCallback<TournamentSchedule> callback)
        {
            Session.GetTournaments(TournamentScheduleID, 0, LastUpdate, actionRequirement, delegate(Response<TournamentSchedule, Tournament[]> result, TournamentSchedule schedule, Tournament[] tournaments) {
                if(callback != null){
                    Response<TournamentSchedule> response = new Response<TournamentSchedule>(schedule, result.Headers, result.ResponseTime, result.Error);
                    callback(response, schedule);
                }
            });
        }

        #endregion
    }
}
