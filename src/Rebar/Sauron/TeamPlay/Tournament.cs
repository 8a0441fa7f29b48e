using Rebar.Util;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay {
    /// <summary>
    /// A TeamPlay tournament.
    /// </summary>
    public class Tournament : SessionObject {
        #region Notifications

        /// <summary>
        /// Notification for when the tournaments are over and rewards/awards are available. The notification object will be a Tournament object.
        /// </summary>
        public const string EndedNotification = "TeamPlayTournamentEndedNotification";

        #endregion

        #region Internal Variables

        private string rawTournamentData;
        private Dictionary<string, object> parsedTournamentData;
        private JavaRandom random;
        private int randomNumbersCalculated;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a TeamPlay tournament.
        /// </summary>
        /// <param name="session">The TeamPlay session that this tournament is linked to.</param>
        /// <param name="tournamentID">The ID for this tournament.</param>
        public Tournament(TeamPlaySession session, long tournamentID)
            : base(session) {
            TournamentID = tournamentID;
        }

        /// <summary>
        /// Constructs a TeamPlay tournament.
        /// </summary>
        /// <param name="session">The TeamPlay session that this tournament is linked to.</param>
        /// <param name="tournamentID">The ID for this tournament.</param>
        /// <param name="StartingDate">The date/time this tournament starts.</param>
        /// <param name="EndingDate">The date/time this tournament ends.</param>
        /// <param name="MaximumPlayers">The maximum number of players who can join this tournament.</param>
        /// <param name="RegisteredPlayerCount">The current number of players who are registered in this tournament.</param>
        private Tournament(TeamPlaySession session, long tournamentID, DateTime StartingDate, DateTime EndingDate, int MaximumPlayers, int RegisteredPlayerCount)
            : base(session) {
            TournamentID = tournamentID;
            StartDate = StartingDate;
            EndDate = EndingDate;
            MaxPlayers = MaximumPlayers;
            RegisteredPlayers = RegisteredPlayerCount;
            // We don't need this, thus, -1
            NumberOfFriendsRegistered = -1;
        }


        /// <summary>
        /// Produces a tournament fixed with the passed parameters.  This is only meant for use in unit tests.
        /// </summary>
        /// <param name="session">The TeamPlay session that this tournament is linked to.</param>
        /// <param name="tournamentID">The ID for this tournament.</param>
        /// <param name="StartingDate">The date/time this tournament starts.</param>
        /// <param name="EndingDate">The date/time this tournament ends.</param>
        /// <param name="MaximumPlayers">The maximum number of players who can join this tournament.</param>
        /// <param name="RegisteredPlayerCount">The current number of players who are registered in this tournament.</param>
        /// <returns>The created tournament.</returns>
        public static Tournament CreateTournamentForUnitTests(TeamPlaySession session, long tournamentID, DateTime StartingDate, DateTime EndingDate, int MaximumPlayers, int RegisteredPlayerCount) {

            return new Tournament(session, tournamentID, StartingDate, EndingDate, MaximumPlayers, RegisteredPlayerCount);
        }

        #endregion

        #region Tournament Properties


        /// <summary>
        /// The ID for this tournament.
        /// </summary>
        public long TournamentID { get; private set; }

        /// <summary>
        /// The date/time that this tournament starts.
        /// </summary>
        public DateTime StartDate { get; internal set; }

        /// <summary>
        /// The date/time that this tournament ends.
        /// </summary>
        public DateTime EndDate { get; internal set; }

        /// <summary>
        /// The maximum number of players that can participate in this tournament.
        /// </summary>
        public int MaxPlayers { get; internal set; }

        /// <summary>
        /// The number of players that are currently participating in this tournament.
        /// </summary>
        public int RegisteredPlayers { get; internal set; }

        /// <summary>
        /// The raw state for the tournament.  This is used internally to determine what state an event is in and when it begins and ends.
        /// </summary>
        public byte RawState {
            internal set;
            get;
        }

        /// <summary>
        /// The current state of the tournament.
        /// </summary>
        public TournamentState State {
            get {
                // RawState is split into four bands: below 80 is NotStarted, 80 to 143 is Active,
                // 144 to 170 is Completing, and 171 or above is Completed. Any byte value falls
                // into exactly one band.
                if(RawState < 80) {
                    return TournamentState.NotStarted;
                } else if(RawState < 144) {
                    return TournamentState.Active;
                } else if(RawState < 171) {
                    return TournamentState.Completing;
                } else {
                    return TournamentState.Completed;
                }
            }
        }

        /// <summary>
        /// The scoring type for the tournament.
        /// </summary>
        public TournamentScoringType ScoreType { get; internal set; }

        /// <summary>
        /// The scoring type seed.  This value is used to produce the randomized part of the scoring security.
        /// </summary>
        internal long ScoreSeed { get; set; }

        /// <summary>
        /// The raw tournament data that was sent down from the server.  This is a JSON string defined by the game the tournament
        /// belongs to.  Note: You are able to override the tournament data property with a JSON string from the server if it isn't  
        /// what you are looking for. 
        /// </summary>
        public string RawTournamentData {
            get { return rawTournamentData; }
            internal set {
                // The cached dictionary is cleared before the raw string is replaced, so the next
                // read of TournamentData parses the new JSON instead of returning the old result.
                parsedTournamentData = null;
                rawTournamentData = value;
            }
        }

        /// <summary>
        /// The raw tournament data that was sent down from the server.  This is keys defined by the game the tournament
        /// belongs to.  Note: You are able to override the tournament data property with a dictionary if it isn't is
        /// not what you are looking for.
        /// </summary>
        public Dictionary<string, object> TournamentData {
            get {
                // The JSON is parsed only on first read and then cached. If parsing gives null,
                // nothing is cached, so every later read tries to parse again and returns null.
                if(parsedTournamentData == null) {
                    JSONObject parsedTournament = JSONObject.Parse(RawTournamentData);
                    if(parsedTournament != null) {
                        parsedTournamentData = parsedTournament.ToDictionary();
                    }
                }
                return parsedTournamentData;
            }
        }

        /// <summary>
        /// Codifies whether or not the player has registered or joined up with this tournament.
        /// </summary>
        public bool Registered { get; internal set; }

        #endregion

        #region User Operations

        /// <summary>
        /// Joins the current player to the tournament on the server.
        /// </summary>
        /// <param name="clan">The clan that the player wants to be on.</param>
        /// <param name="callback">The callback that is called when the player has joined the tournament.</param>
        public void Join(Clan clan, TeamPlayCallback<Tournament> callback) {
            Session.Join(this, clan, callback);
        }

        #endregion

        #region Tournament State

        /// <summary>
        /// The clan that the player has registered with.
        /// </summary>
        public ulong PlayerClanID { get; internal set; }

        /// <summary>
        /// The number of players that have registered for the current tournament from the player's clan.
        /// </summary>
        public long PlayerClanNumberOfPlayers { get; internal set; }

        /// <summary>
        /// The number of friends that have been registered through this tournament.
        /// </summary>
        public int NumberOfFriendsRegistered { get; internal set; }

        /// <summary>
        /// The player's score in the tournament.
        /// </summary>
        public PlayerScore PlayerScore { get; internal set; }

        /// <summary>
        /// The player's clan score in the tournament.
        /// </summary>
        public ClanScore ClanScore { get; internal set; }

        /// <summary>
        /// The current trophies that are available for being earned through this tournament.
        /// </summary>
        public TrophyType[] Trophies { get; internal set; }

        /// <summary>
        /// The schedule that this tournament belongs to.
        /// </summary>
        public TournamentSchedule TournamentSchedule { get; internal set; }

        #endregion

        #region TeamPlay methods

        /// <summary>
        /// Calls before the update operation is performed.
        /// </summary>
        public virtual void WillUpdate() {
        }

        /// <summary>
        /// Calls after the update operation is performed.
        /// </summary>
        public virtual void DidUpdate() {
        }

        /// <summary>
        /// Submits a score, optionally encoded as a specific type, which is used by other clients to verify the score.
        /// The method of verification is determined by the server and may change over time.
        /// </summary>
        /// <param name="score">The score to submit.</param>
        /// <param name="scoreNumber">The number of the score being submitted.</param>
        /// <param name="callback">Optional callback to notify when the score has been submitted.</param>
        public void SubmitScore(long score, int scoreNumber, TeamPlayCallback<Tournament> callback) {
            SubmitScore(score, scoreNumber, null, callback);
        }
        /// <summary>
        /// Submits a score, optionally encoded as a specific type, which is used by other clients to verify the score.
        /// The method of verification is determined by the server and may change over time.
        /// </summary>
        /// <param name="score">The score to submit.</param>
        /// <param name="scoreNumber">The number of the score being submitted.</param>
        /// <param name="scoreDataOrNull">Additional data to submit to the server during the score submit process.</param>
        /// <param name="callback">Optional callback to notify when the score has been submitted.</param>
        public void SubmitScore(long score, int scoreNumber, string scoreDataOrNull, TeamPlayCallback<Tournament> callback) {
            // Without a matching case, the score number is used as the bucket. TotalScore does the
            // same thing explicitly, so each numbered score stays separate.
            ulong targetScoreType = (ulong)scoreNumber;
            switch(ScoreType) {
                case TournamentScoringType.TotalScore:
                    targetScoreType = (ulong)scoreNumber;
                    break;
                case TournamentScoringType.SessionBest:
                    // SessionBest and OverallBest always send bucket 1, so every submission
                    // competes for the same slot.
                    targetScoreType = 1;
                    break;
                case TournamentScoringType.DailyBest:
                    // DailyBest builds its bucket from the local calendar day. For example, day 45
                    // of a year Y gives 45 + Y * 366. Days of the year never exceed 366, so two
                    // different days never share a bucket.
                    DateTime currentTime = TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
                    targetScoreType = (ulong)(currentTime.DayOfYear + currentTime.Year * 366);
                    break;
                case TournamentScoringType.OverallBest:
                    targetScoreType = 1;
                    break;
            }

            // The passcode is based on scoreNumber, not on targetScoreType. It is the
            // scoreNumber-th value from the generator seeded with ScoreSeed.
            Session.SubmitScore(this, score, targetScoreType, CalculatePasscode(scoreNumber), scoreDataOrNull, callback);
        }
        /// <summary>
        /// Submits points earned for a clan, under a score type and with a key the caller computed
        /// (SessionData.CalculateScoreKey) in place of the seeded passcode. Points for a clan other
        /// than the one the player plays for in this tournament are refused with BadRequest.
        /// </summary>
        public void SubmitScore(ulong clanID, long score, int scoreType, int scoreKey, TeamPlayCallback<Tournament> callback) {
            if(clanID != PlayerClanID) {
                if(callback != null) {
                    callback(new Response<Tournament>(this, default(Headers), TimeUtil.BestGuessCurrentDateTime,
                        new Error(ErrorType.BadRequest, "Points for clan " + clanID + " do not belong to tournament " + TournamentID)), this);
                }
                return;
            }
            Session.SubmitScore(this, score, (ulong)(uint)scoreType, scoreKey, null, callback);
        }

        /// <summary>
        /// This returns the number-th value (counting from 1) of the JavaRandom sequence seeded
        /// with ScoreSeed. The generator and a counter are kept between calls, so asking for a
        /// later number only advances the sequence instead of starting over.
        /// </summary>
        private int CalculatePasscode(int number) {
            if(random == null) {
                random = new JavaRandom(ScoreSeed);
            }

            // If a number at or below the current position is asked for, the generator is reseeded
            // and the counter reset. Without this, the same number could give a different value.
            // For example, after number 5, asking for 3 reseeds and draws 3 values.
            if(randomNumbersCalculated >= number) {
                random.SetSeed(ScoreSeed);
                randomNumbersCalculated = 0;
            }
            int result = 0;
            // If number is zero or negative, nothing is drawn and the result is 0.
            while(randomNumbersCalculated < number) {
                result = random.NextInt();
                randomNumbersCalculated++;
            }
            return result;
        }

        /// <summary>
        /// Refreshes the tournament's data on the server, if necessary.
        /// </summary>
        /// <param name="actionRequirement">The server may only refresh data for a given action criteria.</param>
        /// <param name="callback">An optional callback that notifies the caller if the tournament has been refreshed.</param>
        public void Refresh(string actionRequirement, TeamPlayCallback<Tournament> callback) {
            // The first argument 0 and the TournamentID ask for this single tournament. The reply
            // may contain others, so the matching one is picked out below.
            Session.GetTournaments(0, TournamentID, this.TournamentSchedule.LastUpdate, actionRequirement, delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule schedule, Tournament[] tournaments) {
                if(callback != null) {
                    // This stays null if the reply does not include this tournament ID. The
                    // callback still runs with the response error.
                    Tournament theTournament = null;
                    foreach(Tournament tournament in tournaments) {
                        if(tournament.TournamentID == TournamentID) {
                            theTournament = tournament;
                            break;
                        }
                    }

                    Response<Tournament> newResponse = new Response<Tournament>(theTournament, response.Headers, response.ResponseTime, response.Error);
                    callback(newResponse, theTournament);
                }
            });
        }

        /// <summary>
        /// Refreshes scores for the information available on the tournament.
        /// </summary>
        /// <param name="leaderboardsToRefresh">The leaderboards to refresh, only those that are in our cache.</param>
        /// <param name="callback">An optional callback that notifies the caller if the refresh scores call is finished.</param>
        public void RefreshScores(DateTime timeRequirement, LeaderboardType leaderboardsToRefresh, TeamPlayCallback<Tournament> callback) {
            bool needsServerRequest = false;

            // Are we trying to refresh the clan rankings?
            if((leaderboardsToRefresh & LeaderboardType.ClanRankings) == LeaderboardType.ClanRankings) {
                ScoreList<ClanScore> clanScoreList = Session.ClanScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0, false));
                // The clan rankings and the overall MVPs use the same identifier (clan 0, not
                // friends). They are kept apart only because they come from different factories.
                needsServerRequest = (clanScoreList == null) || clanScoreList.LastUpdate < timeRequirement;
            }

            // Are we trying to refresh the overall mvps?
            if(!needsServerRequest && (leaderboardsToRefresh & LeaderboardType.OverallMVPs) == LeaderboardType.OverallMVPs) {
                ScoreList<PlayerScore> overallMVPList = Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0, false));
                needsServerRequest = (overallMVPList == null) || overallMVPList.LastUpdate < timeRequirement;
            }

            // Are we trying to refresh the clan mvps?
            if(!needsServerRequest && (leaderboardsToRefresh & LeaderboardType.ClanMVPs) == LeaderboardType.ClanMVPs && this.PlayerClanID != 0) {
                ScoreList<PlayerScore> clanMVPList = Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, this.PlayerClanID, false));
                needsServerRequest = (clanMVPList == null) || clanMVPList.LastUpdate < timeRequirement;
            }

            // Are we trying to refresh the friend mvps?
            if(!needsServerRequest && (leaderboardsToRefresh & LeaderboardType.FriendMVPs) == LeaderboardType.FriendMVPs && Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer) {
                ScoreList<PlayerScore> friendMVPList = Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0, true));
                needsServerRequest = (friendMVPList == null) || friendMVPList.LastUpdate < timeRequirement;
            }

            if(needsServerRequest) {
                // If the reply has no score lists, the callback gets a null tournament. Otherwise
                // it gets the tournament of the first list.
                Session.GetRankings(string.Empty, PlayerClanID, this.TournamentSchedule.TournamentScheduleID, this.TournamentSchedule.LastUpdate, TournamentID, 1, leaderboardsToRefresh, delegate(Response<ScoreList[]> response, ScoreList[] scoreLists) {
                    if(callback != null) {
                        Tournament tournament = null;
                        if(scoreLists != null && scoreLists.Length > 0) {
                            tournament = scoreLists[0].Tournament;
                        }
                        Response<Tournament> newResponse = new Response<Tournament>(tournament, response.Headers, response.ResponseTime, response.Error);
                        callback(newResponse, tournament);
                    }
                });
            } else if(callback != null) {
                // When everything is fresh enough, the callback gets a null response. The
                // tournament comes from the factory cache, or is this object if the cache has
                // none.
                callback(null, Session.TournamentFactory.GetCached(TournamentID) ?? this);
            }
        }

        /// <summary>
        /// Gets the current clan scores for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetClanScores(TeamPlayCallback<Tournament, ScoreList<ClanScore>> callback) {
            // Asynchronous calls need to return within 5 min on the server or they will be sent back down.
            GetClanScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }

        /// <summary>
        /// Gets the current clan scores for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="timeRequirement">The time required to be cached on the server.  If the cached copy of the server is older
        /// than this requirement then the server will refresh its copy of the data.</param>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetClanScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<ClanScore>> callback) {
            // Clan 0 with friends off identifies the tournament-wide list. The overall MVPs use
            // the same identifier in the player-score factory.
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0, false);

            // Synchronize the clan score list with the server.
            Session.ClanScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<ClanScore>> response, ScoreList<ClanScore> scoreList) {
                ConvertSingleResponseToDoubleResponse<ClanScore>(response, scoreList, callback);
            });
        }

        /// <summary>
        /// Gets the current global mvp scores for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetTopPlayersScores(TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback) {
            // Asynchronous calls need to return within 5 min on the server or they will be sent back down.
            GetTopPlayersScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }

        /// <summary>
        /// Gets the current global mvp scores for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="timeRequirement">The time required to be cached on the server.  If the cached copy of the server is older
        /// than this requirement then the server will refresh its copy of the data.</param>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetTopPlayersScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback) {
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0, false);

            // Synchronize the player score list with the server.
            Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<PlayerScore>> response, ScoreList<PlayerScore> scoreList) {
                ConvertSingleResponseToDoubleResponse<PlayerScore>(response, scoreList, callback);
            });
        }

        /// <summary>
        /// Gets the current top player scores of a clan for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="clan">The clan whose top players are requested.</param>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetClanTopPlayerScores(Clan clan, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback) {
            // Asynchronous calls need to return within 5 min on the server or they will be sent back down.
            GetClanTopPlayerScores(clan, TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }

        /// <summary>
        /// Gets the current top player scores of a clan for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="clan">The clan whose top players are requested.</param>
        /// <param name="timeRequirement">The time required to be cached on the server.  If the cached copy of the server is older
        /// than this requirement then the server will refresh its copy of the data.</param>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetClanTopPlayerScores(Clan clan, DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback) {
            // The clan must not be null, because its ClanID goes into the identifier.
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, clan.ClanID, false);

            // Synchronize the player score list with the server.
            Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<PlayerScore>> response, ScoreList<PlayerScore> scoreList) {
                ConvertSingleResponseToDoubleResponse<PlayerScore>(response, scoreList, callback);
            });
        }

        /// <summary>
        /// Gets the current friend scores for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetFriendScores(TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback) {
            // Asynchronous calls need to return within 5 min on the server or they will be sent back down.
            GetFriendScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }

        /// <summary>
        /// Gets the current friend scores for the tournament, possibly queuing up a refresh on the server from the client.
        /// </summary>
        /// <param name="timeRequirement">The time required to be cached on the server.  If the cached copy of the server is older
        /// than this requirement then the server will refresh its copy of the data.</param>
        /// <param name="callback">The callback to notify when the data requested is available.</param>
        public void GetFriendScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback = null) {
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0, true);

            // Synchronize the player score list with the server.
            Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<PlayerScore>> response, ScoreList<PlayerScore> scoreList) {
                ConvertSingleResponseToDoubleResponse<PlayerScore>(response, scoreList, callback);
            });
        }

        /// <summary>
        /// This reshapes a score-list reply into a tournament-plus-list reply. When the reply is
        /// null, the callback still runs, with a null response. When the list is null, the
        /// tournament is null.
        /// </summary>
        private void ConvertSingleResponseToDoubleResponse<T>(Response<ScoreList<T>> response, ScoreList<T> list, TeamPlayCallback<Tournament, ScoreList<T>> callback)
            where T : Score {
            if(callback != null) {
                Tournament tournament = list == null ? null : list.Tournament;
                Response<Tournament, ScoreList<T>> newResponse = null;
                if(response != null) {
                    newResponse = new Response<Tournament, ScoreList<T>>(tournament, list, response.Headers, response.ResponseTime, response.Error);
                }
                callback(newResponse, tournament, list);
            }
        }

        #endregion
    }
}
