/*
 * Holds serializable player records: gameplay counters in StatsData, tournament membership in
 * TeamPlayData and TournamentData, and in-app purchase contents in TransactionData. StatsData and
 * TeamPlayData each offer the same four operations. DiffersFrom gives a quick changed/unchanged
 * answer, HasNontrivialData tells whether anything beyond defaults is stored, CollectDifferences
 * reports field-by-field changes against an earlier copy, and Validate repairs an object after
 * loading. Validate needs to run after deserialization and before the other operations, because
 * fields marked OptionalField come back null when older data lacks them. TransactionData controls
 * its own serialized layout through ISerializable and rebuilds its contents dictionary from
 * parallel key and value arrays.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebar.Sauron.TeamPlay;

/// <summary>
/// Player statistics saved with the default field-by-field serializer. Both public fields and
/// private backing fields are written, so renaming or removing any field changes what older saved
/// data maps onto.
/// </summary>
[Serializable]
public class StatsData
{
    /// <summary>
    /// These counters are plain public fields. The code here neither clamps them nor reports their
    /// changes anywhere; callers write them directly.
    /// </summary>
    public int BestPeriodScore;
	public int CurrentWinningGameStreak;
	public int CurrentLosingGameStreak;
	public int CurrentStanleyCupStreak;
	public int TargetsBroken;
	public int WaterBottlesBroken;
	public int SessionCount;
	public int TapjoyOfferCount;

        /// <summary>
        /// Only InAppPurchaseMade writes these two fields, and it always sets them together. Their
        /// properties are read-only.
        /// </summary>
        private int previousInAppPurchase; 
        private Int64 previousInAppPurchaseTime;
    	
        /// <summary>
        /// Private counters exposed through properties further down. Some of those property names
        /// differ from the field names, for example TotalMulligans reads mulligansPurchased, and
        /// several setters also forward the new value to AnalyticsVariables.
        /// </summary>
        private int gamesPlayed;
    	private int mulligansPurchased;
    	private int shotsTaken;
    	private int shotsMade;
        private int playoffGameWin;
    	private int playoffGameLoss;
    	private int playoffSeriesWin;
    	private int playoffSeriesLoss;
    	private int stanleyCupGameWin;
    	private int stanleyCupGameLoss;
    	private int stanleyCupSeriesLoss;
    	private int bestShotStreak;
    	private int bestShotScore;
    	private int bestGameScore;
    	private int bestTargetStreak;
    	private int gameWins;

        /// <summary>
        /// Seven slots per array. Default deserialization does not run field initializers, so data
        /// saved before these fields existed loads them as null. Validate then replaces them with
        /// zero-filled arrays of length 7.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        public int[] NotificationSeenCount = new int[7];
        [OptionalField(VersionAdded = 2)]
        public int[] NotificationOpenedCount = new int[7];
        
        public StatsData()
        {
        }
        
        /// <summary>
        /// Returns true as soon as any scalar counter or any notification array element differs
        /// from the matching value in other. It reads the counters through their properties.
        /// SequenceEqual needs both arrays to be non-null, which Validate ensures after loading.
        /// Two arrays of different lengths count as different.
        /// </summary>
        public bool DiffersFrom(StatsData other)
        {
            return this.BestPeriodScore != other.BestPeriodScore ||
				this.CurrentWinningGameStreak != other.CurrentWinningGameStreak ||
				this.CurrentLosingGameStreak != other.CurrentLosingGameStreak ||
				this.CurrentStanleyCupStreak != other.CurrentStanleyCupStreak ||
				this.TargetsBroken != other.TargetsBroken ||
				this.WaterBottlesBroken != other.WaterBottlesBroken ||
				this.SessionCount != other.SessionCount ||
				this.TapjoyOfferCount != other.TapjoyOfferCount ||
				this.PreviousInAppPurchase != other.PreviousInAppPurchase ||
				this.PreviousInAppPurchaseTime != other.PreviousInAppPurchaseTime ||
				this.GamesPlayed != other.GamesPlayed ||
				this.TotalMulligans != other.TotalMulligans ||
				this.ShotsTaken != other.ShotsTaken ||
				this.ShotsMade != other.ShotsMade ||
				this.PlayoffGameWin != other.PlayoffGameWin ||
				this.PlayoffGameLoss != other.PlayoffGameLoss ||
				this.PlayoffSeriesWin != other.PlayoffSeriesWin ||
				this.PlayoffSeriesLoss != other.PlayoffSeriesLoss ||
				this.StanleyCupGameWin != other.StanleyCupGameWin ||
				this.StanleyCupGameLoss != other.StanleyCupGameLoss ||
				this.StanleyCupSeriesLoss != other.StanleyCupSeriesLoss ||
				this.LongestStreak != other.LongestStreak ||
				this.BestSingleShot != other.BestSingleShot ||
				this.BestGameScore != other.BestGameScore ||
				this.BestTargetStreak != other.BestTargetStreak ||
				this.GameWins != other.GameWins ||
                !this.NotificationSeenCount.SequenceEqual(other.NotificationSeenCount) ||
                !this.NotificationOpenedCount.SequenceEqual(other.NotificationOpenedCount);
        }
        
        /// <summary>
        /// True when any counter or notification slot is positive. Counters that are zero or
        /// negative count as empty, so a freshly built or freshly loaded default object returns
        /// false. PreviousInAppPurchaseTime is not part of this check.
        /// </summary>
        public bool HasNontrivialData()
        {
            if (this.BestPeriodScore > 0 || this.CurrentWinningGameStreak > 0 ||
                this.CurrentLosingGameStreak > 0 || this.CurrentStanleyCupStreak > 0 ||
                this.TargetsBroken > 0 || this.WaterBottlesBroken > 0 ||
                this.SessionCount > 0 || this.TapjoyOfferCount > 0 ||
                this.PreviousInAppPurchase > 0 || 
                this.GamesPlayed > 0 || this.TotalMulligans > 0 || this.ShotsTaken > 0 ||
                this.ShotsMade > 0 || this.PlayoffGameWin > 0 || this.PlayoffGameLoss > 0 ||
                this.PlayoffSeriesWin > 0 || this.PlayoffSeriesLoss > 0 ||
                this.StanleyCupGameWin > 0 || this.StanleyCupGameLoss > 0 ||
                this.StanleyCupSeriesLoss > 0 || this.LongestStreak > 0 ||
                this.BestSingleShot > 0 || this.BestGameScore > 0 ||
                this.BestTargetStreak > 0 || this.GameWins > 0)
            {
                return true;
            }

            // The notification arrays are checked only after every scalar counter is zero. A
            // single positive slot in either array is enough to return true.
            foreach (int count in this.NotificationSeenCount)
            {
                if (count > 0) return true;
            }

            foreach (int count in this.NotificationOpenedCount)
            {
                if (count > 0) return true;
            }

            return false;
        }
        
        /// <summary>
        /// Appends one entry to differences for each field whose value changed, passing the
        /// original value before the current one and tagging each entry with prefix and the field
        /// name. The names written here match the property names, not the private field names, so a
        /// report reads, for example, TotalMulligans rather than mulligansPurchased.
        /// </summary>
        public void CollectDifferences(StatsData originalStats, List<Difference> differences, string prefix)
        {
            Difference.AddNewIfDifferent(differences, prefix, "BestPeriodScore", originalStats.BestPeriodScore, this.BestPeriodScore);
            Difference.AddNewIfDifferent(differences, prefix, "CurrentWinningGameStreak", originalStats.CurrentWinningGameStreak, this.CurrentWinningGameStreak);
            Difference.AddNewIfDifferent(differences, prefix, "CurrentLosingGameStreak", originalStats.CurrentLosingGameStreak, this.CurrentLosingGameStreak);
            Difference.AddNewIfDifferent(differences, prefix, "CurrentStanleyCupStreak", originalStats.CurrentStanleyCupStreak, this.CurrentStanleyCupStreak);
            Difference.AddNewIfDifferent(differences, prefix, "TargetsBroken", originalStats.TargetsBroken, this.TargetsBroken);
            Difference.AddNewIfDifferent(differences, prefix, "WaterBottlesBroken", originalStats.WaterBottlesBroken, this.WaterBottlesBroken);
            Difference.AddNewIfDifferent(differences, prefix, "SessionCount", originalStats.SessionCount, this.SessionCount);
            Difference.AddNewIfDifferent(differences, prefix, "TapjoyOfferCount", originalStats.TapjoyOfferCount, this.TapjoyOfferCount);
            Difference.AddNewIfDifferent(differences, prefix, "PreviousInAppPurchase", originalStats.PreviousInAppPurchase, this.PreviousInAppPurchase);
            Difference.AddNewIfDifferent(differences, prefix, "PreviousInAppPurchaseTime", originalStats.PreviousInAppPurchaseTime, this.PreviousInAppPurchaseTime);
            Difference.AddNewIfDifferent(differences, prefix, "GamesPlayed", originalStats.GamesPlayed, this.GamesPlayed);
            Difference.AddNewIfDifferent(differences, prefix, "TotalMulligans", originalStats.TotalMulligans, this.TotalMulligans);
            Difference.AddNewIfDifferent(differences, prefix, "ShotsTaken", originalStats.ShotsTaken, this.ShotsTaken);
            Difference.AddNewIfDifferent(differences, prefix, "ShotsMade", originalStats.ShotsMade, this.ShotsMade);
            Difference.AddNewIfDifferent(differences, prefix, "PlayoffGameWin", originalStats.PlayoffGameWin, this.PlayoffGameWin);
            Difference.AddNewIfDifferent(differences, prefix, "PlayoffGameLoss", originalStats.PlayoffGameLoss, this.PlayoffGameLoss);
            Difference.AddNewIfDifferent(differences, prefix, "PlayoffSeriesWin", originalStats.PlayoffSeriesWin, this.PlayoffSeriesWin);
            Difference.AddNewIfDifferent(differences, prefix, "PlayoffSeriesLoss", originalStats.PlayoffSeriesLoss, this.PlayoffSeriesLoss);
            Difference.AddNewIfDifferent(differences, prefix, "StanleyCupGameWin", originalStats.StanleyCupGameWin, this.StanleyCupGameWin);
            Difference.AddNewIfDifferent(differences, prefix, "StanleyCupGameLoss", originalStats.StanleyCupGameLoss, this.StanleyCupGameLoss);
            Difference.AddNewIfDifferent(differences, prefix, "StanleyCupSeriesLoss", originalStats.StanleyCupSeriesLoss, this.StanleyCupSeriesLoss);
            Difference.AddNewIfDifferent(differences, prefix, "LongestStreak", originalStats.LongestStreak, this.LongestStreak);
            Difference.AddNewIfDifferent(differences, prefix, "BestSingleShot", originalStats.BestSingleShot, this.BestSingleShot);
            Difference.AddNewIfDifferent(differences, prefix, "BestGameScore", originalStats.BestGameScore, this.BestGameScore);
            Difference.AddNewIfDifferent(differences, prefix, "BestTargetStreak", originalStats.BestTargetStreak, this.BestTargetStreak);
            Difference.AddNewIfDifferent(differences, prefix, "GameWins", originalStats.GameWins, this.GameWins);
            // The two arrays are compared element by element through
            // Difference.AddForEachListItemDifferent instead of as a single value.
            Difference.AddForEachListItemDifferent(differences, prefix, "NotificationSeenCount", originalStats.NotificationSeenCount, this.NotificationSeenCount);
            Difference.AddForEachListItemDifferent(differences, prefix, "NotificationOpenedCount", originalStats.NotificationOpenedCount, this.NotificationOpenedCount);
        }
        
        /// <summary>
        /// Builds a single-line debug string of Name=value pairs in the same order as DiffersFrom
        /// and CollectDifferences, with the two arrays formatted by ArrayToString.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("[StatsData: ");
            builder.AppendFormat("BestPeriodScore={0}, ", this.BestPeriodScore);
            builder.AppendFormat("CurrentWinningGameStreak={0}, ", this.CurrentWinningGameStreak);
            builder.AppendFormat("CurrentLosingGameStreak={0}, ", this.CurrentLosingGameStreak);
            builder.AppendFormat("CurrentStanleyCupStreak={0}, ", this.CurrentStanleyCupStreak);
            builder.AppendFormat("TargetsBroken={0}, ", this.TargetsBroken);
            builder.AppendFormat("WaterBottlesBroken={0}, ", this.WaterBottlesBroken);
            builder.AppendFormat("SessionCount={0}, ", this.SessionCount);
            builder.AppendFormat("TapjoyOfferCount={0}, ", this.TapjoyOfferCount);
            builder.AppendFormat("PreviousInAppPurchase={0}, ", this.PreviousInAppPurchase);
            builder.AppendFormat("PreviousInAppPurchaseTime={0}, ", this.PreviousInAppPurchaseTime);
            builder.AppendFormat("GamesPlayed={0}, ", this.GamesPlayed);
            builder.AppendFormat("TotalMulligans={0}, ", this.TotalMulligans);
            builder.AppendFormat("ShotsTaken={0}, ", this.ShotsTaken);
            builder.AppendFormat("ShotsMade={0}, ", this.ShotsMade);
            builder.AppendFormat("PlayoffGameWin={0}, ", this.PlayoffGameWin);
            builder.AppendFormat("PlayoffGameLoss={0}, ", this.PlayoffGameLoss);
            builder.AppendFormat("PlayoffSeriesWin={0}, ", this.PlayoffSeriesWin);
            builder.AppendFormat("PlayoffSeriesLoss={0}, ", this.PlayoffSeriesLoss);
            builder.AppendFormat("StanleyCupGameWin={0}, ", this.StanleyCupGameWin);
            builder.AppendFormat("StanleyCupGameLoss={0}, ", this.StanleyCupGameLoss);
            builder.AppendFormat("StanleyCupSeriesLoss={0}, ", this.StanleyCupSeriesLoss);
            builder.AppendFormat("LongestStreak={0}, ", this.LongestStreak);
            builder.AppendFormat("BestSingleShot={0}, ", this.BestSingleShot);
            builder.AppendFormat("BestGameScore={0}, ", this.BestGameScore);
            builder.AppendFormat("BestTargetStreak={0}, ", this.BestTargetStreak);
            builder.AppendFormat("GameWins={0}, ", this.GameWins);
            builder.AppendFormat("NotificationSeenCount={0}, ", ArrayToString(NotificationSeenCount));
            builder.AppendFormat("NotificationOpenedCount={0}, ", ArrayToString(NotificationOpenedCount));

            return builder.ToString();
        }

        /// <summary>
        /// Formats an int array as a bracketed list. For example, {3, 0, 1} becomes "[3, 0, 1]" and
        /// an empty array becomes "[]".
        /// </summary>
        private string ArrayToString(int[] array)
        {
            StringBuilder builder = new StringBuilder("[");
            foreach (int i in array)
            {
                builder.AppendFormat("{0}, ", i);
            }
            
            // Remove trailing ", "
            if (array.Length > 0)
            {
                // Each element was written with a trailing ", ", so removing the last two
                // characters drops the final separator. The length check stops this from cutting
                // into "[" when there are no elements.
                builder.Remove(builder.Length - 2, 2);
            }

            builder.Append("]");

            return builder.ToString();
        }

        /// <summary>
        /// Repairs data after loading and always returns true. Array.Resize on a null reference
        /// creates a new zero-filled array of the requested size. On a shorter array it keeps the
        /// existing values and pads with zeros, so {4, 2, 1, 0, 5} becomes {4, 2, 1, 0, 5, 0, 0}.
        /// Arrays that already have 7 or more slots are left unchanged.
        /// </summary>
        public bool Validate()
        {
            if (this.NotificationSeenCount == null || this.NotificationSeenCount.Length < 7)
            {
                Array.Resize(ref this.NotificationSeenCount, 7);
            }

            if (this.NotificationOpenedCount == null || this.NotificationOpenedCount.Length < 7)
            {
                Array.Resize(ref this.NotificationOpenedCount, 7);
            }
            
            // No case here returns false; callers that check the result always see success.
            return true;
        }
        
        /// <summary>
        /// The unique identifier of the last in-app purchase made.
        /// </summary>
        public int PreviousInAppPurchase
        {
            get
            {
                return this.previousInAppPurchase;
            }
        }
        
        /// <summary>
        /// The time of when the last in-app purchase was made.
        /// </summary>
        public Int64 PreviousInAppPurchaseTime
        {
            get
            {
                return this.previousInAppPurchaseTime;
            }
        }
        
        /// <summary>
        /// Record that an in-app purchase was made.
        /// </summary>
        public void InAppPurchaseMade(int purchaseID, Int64 purchaseTime)
        {
            // The ID and time are stored as a pair, so they always describe the same purchase. An
            // earlier purchase is overwritten, not kept.
            this.previousInAppPurchase = purchaseID;
            this.previousInAppPurchaseTime = purchaseTime;
        }


        public int GamesPlayed
        {
            get { return this.gamesPlayed; }
            set { this.gamesPlayed = value; }
        }
        
        /// <summary>
        /// The property name and the backing field name differ. Serialized data and code that reads
        /// fields by name see mulligansPurchased.
        /// </summary>
        public int TotalMulligans
        {
            get { return this.mulligansPurchased; }
            set { this.mulligansPurchased = value; }
        }
        
        public int ShotsTaken
        {
            get { return this.shotsTaken; }
            set { this.shotsTaken = value; }
        }
        
        public int ShotsMade
        {
            get { return this.shotsMade; }
            set { this.shotsMade = value; }
        }
        
        /// <summary>
        /// Besides storing the value, this setter and the other playoff, Stanley Cup and GameWins
        /// setters forward the new total to AnalyticsVariables. Writing the private field directly
        /// would skip that call.
        /// </summary>
        public int PlayoffGameWin
        {
            get { return this.playoffGameWin; }
            set
            { 
                this.playoffGameWin = value;
                AnalyticsVariables.SetPlayoff_game_winBecauseGameplay(value);
            }
        }
        
        public int PlayoffGameLoss
        {
            get { return this.playoffGameLoss; }
            set
            {
                this.playoffGameLoss = value;
                AnalyticsVariables.SetPlayoff_game_lossBecauseGameplay(value);
            }
        }
        
        public int PlayoffSeriesWin
        {
            get { return this.playoffSeriesWin; }            
            set
            {
                this.playoffSeriesWin = value;
                AnalyticsVariables.SetPlayoff_series_winBecauseGameplay(value);
            }
        }
        
        public int PlayoffSeriesLoss
        {
            get { return this.playoffSeriesLoss; }
            set
            {
                this.playoffSeriesLoss = value;
                AnalyticsVariables.SetPlayoff_series_lossBecauseGameplay(value);
            }
        }
        
        public int StanleyCupGameWin
        {
            get { return this.stanleyCupGameWin; }
            set
            {
                this.stanleyCupGameWin = value;
                AnalyticsVariables.SetStanley_cup_game_winBecauseGameplay(value);
            }
        }
        
        public int StanleyCupGameLoss
        {
            get { return this.stanleyCupGameLoss; }
            set
            {
                this.stanleyCupGameLoss = value;
                AnalyticsVariables.SetStanley_cup_game_lossBecauseGameplay(value);
            }
        }
        
        public int StanleyCupSeriesLoss
        {
            get { return this.stanleyCupSeriesLoss; }
            set
            {
                this.stanleyCupSeriesLoss = value;
                AnalyticsVariables.SetStanley_cup_series_lossBecauseGameplay(value);
            }
        }
        
        /// <summary>
        /// LongestStreak is backed by bestShotStreak and BestSingleShot by bestShotScore. Unlike
        /// the playoff setters, these setters only store the value.
        /// </summary>
        public int LongestStreak
        {
            get { return this.bestShotStreak; }
            set { this.bestShotStreak = value; }
        }
        
        public int BestSingleShot
        {
            get { return this.bestShotScore; }
            set { this.bestShotScore = value; }
        }
        
        public int BestGameScore
        {
            get { return this.bestGameScore; }
            set { this.bestGameScore = value; }
        }
        
        public int BestTargetStreak
        {
            get { return this.bestTargetStreak; }
            set { this.bestTargetStreak = value; }
        }
        
        /// <summary>
        /// Each assignment forwards the new total to AnalyticsVariables, even when the value has
        /// not changed.
        /// </summary>
        public int GameWins
        {
            get { return this.gameWins; }
            set
            {
                this.gameWins = value;
                AnalyticsVariables.SetGame_winsBecauseGameplay(value);
            }
        }
}

/// <summary>
/// Team-play identity and per-tournament state. Tournament state now lives in the TournamentData
/// dictionary. The obsolete Tournaments list and ScoresSubmitted fields are kept only so that
/// Validate can move older saved data into that dictionary.
/// </summary>
[Serializable]
public class TeamPlayData
{
    public ulong PlayerID; // 0 if we don't have a PlayerID
    [OptionalField(VersionAdded = 3)]
    public string LocalID; // null if there's no local id

    [Obsolete("There is no team selection when entering tournaments. Users always join the team that they are playing in season mode.")]
    public ulong ClanID; // 0 for "no clan"
    public string TeamPlayName; // TeamPlayName matching PlayerID

    [Obsolete("Because there can be multiple tournaments in progress, this is tracked on a per-tournament basis. Use TournamentData.ScoresSubmitted instead.")]
    public int ScoresSubmitted; // score submissions to Tournament

    /// <summary>
    /// HasNonTrivialData treats any value other than the enum's default as meaningful data.
    /// </summary>
    public TournamentNotificationKey NotificationKey;

    [Obsolete("Hockey day does not exist anymore.")]
    public long? LastHockeyDayPopupTournamentID;

    /// <summary>
    /// Added after the first saved format, so older data loads it as false.
    /// </summary>
    [OptionalField(VersionAdded = 2)]
    public bool UnlockedTeamPlay;

    [Obsolete("Use TournamentData instead.")]
    public List<long> Tournaments = new List<long>();  // Tournaments entered, including previous ones.

    /// <summary>
    /// Keyed by tournament ID, with each value carrying the same ID. Older saved data loads this
    /// dictionary as null because field initializers do not run during deserialization; Validate
    /// recreates it.
    /// </summary>
    [OptionalField(VersionAdded = 3)]
    public SerializableDictionary<long, TournamentData> TournamentData = new SerializableDictionary<long, TournamentData>(); // tournament id -> flags
    
    public TeamPlayData()
    {
    }

    /// <summary>
    /// Lists every tournament that has an entry, whether joined, finished or only remembered.
    /// </summary>
    public IEnumerable<long> KnownTournaments
    {
        get { return this.TournamentData.Keys; }
    }

    /// <summary>
    /// Never creates an entry. An unknown ID, a tournament that was never joined, and a finished
    /// tournament all return false.
    /// </summary>
    public bool IsInTournament(long tournamentID)
    {
        TournamentData data = GetTournamentData(tournamentID, false);
        return data != null && data.Joined && !data.Finished;
    }

    /// <summary>
    /// Creates the entry if needed and marks it joined. The Finished flag is left as it is, so
    /// joining a finished tournament again does not make IsInTournament true.
    /// </summary>
    public void JoinTournament(long tournamentID)
    {
        TournamentData data = GetTournamentData(tournamentID, true);
        data.Joined = true;
    }

    /// <summary>
    /// Returns true only when this call moves a joined, unfinished tournament to finished. A second
    /// call, an unknown ID, or a tournament that was never joined returns false and changes
    /// nothing.
    /// </summary>
    public bool FinishTournament(long tournamentID)
    {
        bool finished = false;
        TournamentData data = GetTournamentData(tournamentID, false);
        if (data != null)
        {
            if (data.Joined && !data.Finished)
            {
                data.Finished = true;
                finished = true;
            }
        }

        return finished;
    }

    /// <summary>
    /// Sets wanting to get a preview popup for the tournament.
    /// </summary>
    /// <param name="tournamentID"></param>
    /// <param name="remind"></param>
    public void SetWantsReminder(long tournamentID, bool remind)
    {
        // An entry is created only when remind is true. Turning reminders off for an unknown
        // tournament therefore adds no empty entry to the dictionary.
        TournamentData data = GetTournamentData(tournamentID, remind);
        if (data != null)
        {
            data.WantsReminder = remind;
        }
    }

    /// <summary>
    /// Unknown tournaments report no reminder.
    /// </summary>
    public bool GetWantsReminder(long tournamentID)
    {
        TournamentData data = GetTournamentData(tournamentID, false);
        return data != null && data.WantsReminder;
    }

    /// <summary>
    /// Looks up the entry for tournamentID. On a miss, TryGetValue leaves data null, and a new
    /// entry is added only when create is true, so callers passing false must handle null.
    /// </summary>
    private TournamentData GetTournamentData(long tournamentID, bool create)
    {
        TournamentData data;
        if (!this.TournamentData.TryGetValue(tournamentID, out data) && create)
        {
            data = new TournamentData(tournamentID);
            this.TournamentData[tournamentID] = data;
        }

        return data;
    }


    /// <summary>
    /// Removing an ID that has no entry is allowed and has no effect.
    /// </summary>
    public void ForgetTournament(long tournamentID)
    {
        this.TournamentData.Remove(tournamentID);
    }

    /// <summary>
    /// Adds an entry with every flag false and ScoresSubmitted at zero. An existing entry is kept
    /// as it is, so its joined and finished state survives.
    /// </summary>
    public void RememberTournament(long tournamentID)
    {
        if (!this.TournamentData.ContainsKey(tournamentID))
        {
            this.TournamentData[tournamentID] = new TournamentData(tournamentID);
        }
    }

    /// <summary>
    /// Increments by 1 the number of scores that have been submitted to the specified tournament.
    /// Does nothing if the player did not join the tournament.
    /// </summary>
    /// <param name="tournamentID"></param>
    /// <returns>The new total number of score submissions to the tournament, or zero if the player did not join the tournament</returns>
    public int IncrementScoreSubmissionsToTournament(long tournamentID)
    {
        int scoresSubmitted = 0;
        TournamentData data = GetTournamentData(tournamentID, false);
        if (data != null)
        {
            if (data.Joined)
            {
                // Pre-increment stores and returns the new count. For example, a joined tournament
                // at 2 becomes 3 and the method returns 3.
                scoresSubmitted = ++data.ScoresSubmitted;
            }
        }

        return scoresSubmitted;
    }


    /// <summary>
    /// Compares the tournament entries first and then the notification key, name and player ID.
    /// </summary>
    public bool DiffersFrom(TeamPlayData other)
    {
        // Because the two dictionaries must have the same number of entries, finding every key of
        // this one in other proves both hold the same key set.
        if (this.TournamentData.Count != other.TournamentData.Count)
        {
            return true;
        }

        
        foreach (long tournamentID in this.TournamentData.Keys)
        {
            // Entries are compared with TournamentData.Equals, which checks ID, ScoresSubmitted,
            // Joined and Finished.
            if ((!other.TournamentData.ContainsKey(tournamentID)) ||
                (!this.TournamentData[tournamentID].Equals(other.TournamentData[tournamentID])))
            {
                return true;
            }
        }
        
        return this.NotificationKey != other.NotificationKey ||
                this.TeamPlayName != other.TeamPlayName ||
                this.PlayerID != other.PlayerID;
    }

    /// <summary>
    /// Any stored tournament entry counts as data, even one that was only remembered and never
    /// joined.
    /// </summary>
    public bool HasNonTrivialData()
    {
        return this.NotificationKey != default(TournamentNotificationKey) ||
            this.TournamentData.Count > 0 ||
            this.TeamPlayName != null ||
            this.PlayerID != 0;
    }
    
    /// <summary>
    /// Repairs data after loading and always returns true. The null check has to come first,
    /// because the migration below reads TournamentData.Count.
    /// </summary>
    public bool Validate()
    {
        if (this.TournamentData == null)
        {
            this.TournamentData = new SerializableDictionary<long, TournamentData>();
        }

#pragma warning disable 612, 618
        // Transition from the old Tournaments member the new TournamentData member
        if (this.Tournaments != null && this.Tournaments.Count > 0 && this.TournamentData.Count == 0)
        {
            // Each ID from the old list becomes a joined entry, and each one gets the same value
            // from the old single ScoresSubmitted counter. For example, Tournaments [10, 11] with
            // ScoresSubmitted 4 gives two joined entries, each with 4 submissions.
            foreach (long tournamentID in this.Tournaments)
            {
                TournamentData newData = new TournamentData(tournamentID);
                newData.Joined = true;
                newData.ScoresSubmitted = this.ScoresSubmitted;
                
                this.TournamentData[tournamentID] = newData;
            }

            // Clearing the old list, together with the empty-dictionary condition above, makes the
            // migration run once and keeps it from overwriting newer entries.
            this.Tournaments.Clear();
        }
#pragma warning restore 612, 618
        
        return true;
    }
    
    public void CollectDifferences(TeamPlayData original, List<Difference> differences, string prefix)
    {
        Difference.AddNewIfDifferent(differences, prefix, "NotificationKey", original.NotificationKey, this.NotificationKey);
        Difference.AddNewIfDifferent(differences, prefix, "PlayerID", original.PlayerID, this.PlayerID);
        // A null name is compared as an empty string, so null against "" is not reported as a
        // change.
        Difference.AddNewIfDifferent(differences, prefix, "TeamPlayName", (original.TeamPlayName != null) ? original.TeamPlayName : string.Empty, (this.TeamPlayName != null)? this.TeamPlayName : string.Empty);

        // Tournament entries are compared per key through
        // Difference.AddForEachDictionaryEntryDifferent instead of being reported as a single
        // value.
        Difference.AddForEachDictionaryEntryDifferent<long, TournamentData>(differences, prefix, "TournamentData", original.TournamentData, this.TournamentData);
    }
}

/// <summary>
/// Per-tournament flags and submission count, stored as values in TeamPlayData.TournamentData. The
/// ID is set once by the constructor and matches the dictionary key.
/// </summary>
[Serializable]
public class TournamentData : IEquatable<TournamentData>
{
    public long ID;
    public int ScoresSubmitted;
    public bool Joined;
    public bool Finished;
    public bool WantsReminder;

    public TournamentData(long id)
    {
        this.ID = id;
    }

    public override string ToString()
    {
        // Picks a label from the two flags. Joined with Finished gives "Finished", Joined alone
        // gives "Joined", and neither gives "Not Joined".
        string stateString = this.Joined ? (this.Finished ? "Finished" : "Joined") : (this.Finished ? "Not joined, but somehow finished??" : "Not Joined");
        return string.Format("[TournamentData: ID={0}, ScoresSubmitted={1}, State={2}]", this.ID, this.ScoresSubmitted, stateString);
    }

    /// <summary>
    /// Compares ID, ScoresSubmitted, Joined and Finished only. Two entries that differ only in
    /// WantsReminder are equal here, so TeamPlayData.DiffersFrom does not see reminder changes.
    /// Object.Equals and GetHashCode are not overridden.
    /// </summary>
    public bool Equals(TournamentData other)
    {
        return ((other.ID == this.ID) &&
                (other.ScoresSubmitted == this.ScoresSubmitted) &&
                (other.Joined == this.Joined) &&
                (other.Finished == this.Finished));
    }
}

/// <summary>
/// An object that can be serialized in order to keep track of what happened in an in-app purchase.
/// </summary>
[Serializable]
public class TransactionData : ISerializable, IEquatable<TransactionData>
{
    public const int PremiumCurrencyItemID = -1;
    public const int BasicCurrencyItemID = -2;
    
    public string Identifier;
    /// <summary>
    /// Maps item ID to amount. Values pass through SecureValue's int conversions on every read and
    /// write in this class.
    /// </summary>
    public SerializableDictionary<int, SecureValue> Contents;
    [OptionalField(VersionAdded = 2)]
    public List<int> ExpirableItems;
    [OptionalField(VersionAdded = 2)]
    public DateTime TransactionDate;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionData"/> class.
    /// This constructor is required in order to implement ISerializable. It is used by the
    /// .NET Deserializer rather than directly.
    /// </summary>
    /// <param name='info'>
    /// Information that tells the Serializer how to store and organize the data in order to
    /// represent it in a serialized form.
    /// </param>
    /// <param name='context'>
    /// The StreamingContext. Not used.
    /// </param>
    /// <exception cref='SerializationException'>
    /// Is thrown when the serialized data is missing or damaged.
    /// </exception>
    public TransactionData(SerializationInfo info, StreamingContext context)
    {
        // Used by the serializer to rebuild the object. The entries are enumerated, not requested
        // by name, because GetObjectData leaves out keys, values, expirables and TransactionDate
        // when they are empty or default. Any entry that is absent keeps the value set before the
        // loop.
        int[] keys = null;
        int[] values = null;

        this.ExpirableItems = new List<int>();
        this.Contents = new SerializableDictionary<int, SecureValue>();

        // Entry names are matched exactly. Names not listed in the switch are ignored.
        SerializationInfoEnumerator enumerator = info.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SerializationEntry next = enumerator.Current;
            switch (next.Name)
            {
                case "Identifier":
                    this.Identifier = System.Convert.ToString(next.Value);
                    break;
                case "keys":
                    // The arrays are read by name with an explicit int[] type. The as cast yields
                    // null if the stored value is not an int array.
                    keys = info.GetValue("keys", typeof(int[])) as int[];
                    break;
                case "values":
                    values = info.GetValue("values", typeof(int[])) as int[];
                    break;
                case "expirables":
                    // Expirable IDs are appended in their stored order, which matters because
                    // equality compares this list in sequence.
                    this.ExpirableItems.AddRange(info.GetValue("expirables", typeof(int[])) as int[]);
                    break;
                case "TransactionDate":
                    this.TransactionDate = System.Convert.ToDateTime(next.Value);
                    break;
            }
        }

        // Must be null or not null together.
        if((keys == null) != (values == null) || 
            (keys != null && keys.Length != values.Length))
        {
            // Raised when only one of the parallel arrays is present, or when their lengths
            // differ; for example 2 keys with 3 values. Otherwise keys[i] could not be paired with
            // values[i] below.
            throw new SerializationException("Transaction has malformed data");
        }

        if (keys == null && this.ExpirableItems == null)
        {
            throw new SerializationException("Transaction has missing data");
        }

        if (keys != null)
        {
            int count = keys.Length;
            for (int i = 0; i < count; i++)
            {
                // Pairs the arrays by index, so keys [5, 7] with values [2, 1] give Contents {5:
                // 2, 7: 1}. If a key repeats, the later value overwrites the earlier one.
                this.Contents[keys[i]] = (SecureValue)values[i];
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionData"/> class.
    /// </summary>
    /// <param name="identifier">
    /// Identifier for the transaction. Typically from the store, and used by the store to track the transaction.
    /// </param>
    public TransactionData(string identifier, DateTime transactionDate)
    {
        // Creates an empty transaction with no contents or expirable items. Contents are then
        // added with AddContents and AddExpirableItem.
        this.Identifier = identifier;
        this.Contents = new SerializableDictionary<int, SecureValue>();
        this.ExpirableItems = new List<int>();
        this.TransactionDate = transactionDate;
    }
    
    #region IEquatable implementation
    /// <summary>
    /// Implemented explicitly, so it runs only when called through
    /// IEquatable&lt;TransactionData&gt;. An ordinary Equals call on a TransactionData variable
    /// uses reference equality instead.
    /// </summary>
    bool IEquatable<TransactionData>.Equals(TransactionData other)
    {
        if(other == null)
        {
            return false;
        }

        if(this.Identifier != other.Identifier ||
           this.TransactionDate != other.TransactionDate)
        {
            return false;
        }

        // Expirable items must match in both order and count. Contents, checked next, ignore
        // order.
        if(!this.ExpirableItems.SequenceEqual(other.ExpirableItems))
        {
            return false;
        }

        if(this.Contents.Count != other.Contents.Count)
        {
            return false;
        }
        
        // Amounts are compared as ints instead of as SecureValue objects. The count check above,
        // together with every key of this one being found in other, means both hold the same key
        // set.
        foreach(KeyValuePair<int, SecureValue> kv in (SerializableDictionary<int, SecureValue>)this.Contents)
        {
            SecureValue otherValue;
            if(!other.Contents.TryGetValue(kv.Key, out otherValue) ||
               (int)otherValue != (int)kv.Value)
            {
                return false;
            }
        }
        
        return true;
    }
    #endregion

    #region ISerializable implementation
    /// <summary>
    /// Populates a <see cref="System.Runtime.Serialization.SerializationInfo"/> with the data
    /// needed to serialize the target object.
    /// </summary>
    /// <param name="info">
    /// The <see cref="System.Runtime.Serialization.SerializationInfo"/> to populate with data.
    /// </param>
    /// <param name="context">
    /// The destination (see <see cref="System.Runtime.Serialization.StreamingContext"/>) for this serialization.
    /// </param>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Writes contents as two parallel int arrays, one for keys and one for amounts. Empty
        // collections and a default date are left out, and the deserialization constructor
        // restores those as empty or default.
        info.AddValue("Identifier", this.Identifier);

        int count = this.Contents.Count;
        if(count > 0)
        {
            int[] keys = new int[count];
            int[] values = new int[count];

            // Keys and values are filled in the same pass, so index i in both arrays refers to the
            // same dictionary entry.
            int i = 0;
            foreach(KeyValuePair<int, SecureValue> kv in (SerializableDictionary<int, SecureValue>)this.Contents)
            {
                keys[i] = kv.Key;
                values[i] = (int)kv.Value;
                i++;
            }

            info.AddValue("keys", keys, typeof(int[]));
            info.AddValue("values", values, typeof(int[]));
        }

        count = this.ExpirableItems.Count;
        if(count > 0)
        {
            info.AddValue("expirables", this.ExpirableItems.ToArray(), typeof(int[]));
        }
        
        // A date equal to default(DateTime) is not written, and reading it back leaves the default
        // value, so an unset date round-trips unchanged.
        if(this.TransactionDate != default(DateTime))
        {
            info.AddValue("TransactionDate", TransactionDate);
        }
    }
    #endregion

    /// <summary>
    /// Add items from a purchase to this transaction.
    /// </summary>
    /// <param name="itemID">Item ID.</param>
    /// <param name="amount">Amount.</param>
    public void AddContents(int itemID, int amount)
    {
        // Amounts add up instead of replacing. Adding 2 to an item that already holds 3 stores 5,
        // and a negative amount lowers the total.
        if(this.Contents.ContainsKey(itemID))
        {
            this.Contents[itemID] = (SecureValue)((int)this.Contents[itemID] + amount);
        }
        else
        {
            this.Contents[itemID] = (SecureValue)amount;
        }
    }

    /// <summary>
    /// Duplicates are allowed; adding the same ID twice stores it twice.
    /// </summary>
    public void AddExpirableItem(int itemID)
    {
        this.ExpirableItems.Add(itemID);
    }

    /// <summary>
    /// Stored amount of the item in the purchase
    /// </summary>
    /// <param name="itemID">Item ID.</param>
    public int this[int itemID]
    {
        // Returns 0 for an item the transaction does not contain, so callers cannot tell a missing
        // item from one stored with amount 0.
        get
        {
            SecureValue count;
            if(Contents.TryGetValue(itemID, out count))
            {
                return (int)count;
            }

            return 0;
        }
    }
    
    public override string ToString()
    {
        // Formats contents as "key=amount" pairs separated by ", ", for example "5=2, 7=1".
        // Expirable IDs are joined with a plain comma.
        StringBuilder contentsBuilder = new StringBuilder();
        foreach (KeyValuePair<int, SecureValue> kvp in this.Contents)
        {
            if (contentsBuilder.Length > 0)
            {
                contentsBuilder.Append(", ");
            }
            
            contentsBuilder.Append(kvp.Key);
            contentsBuilder.Append("=");
            contentsBuilder.Append((int)kvp.Value);
        }
        
        string expirables = string.Join(",", this.ExpirableItems.ConvertAll((i) => i.ToString()).ToArray());
        
        return string.Format("[TransactionData: Identifier={0}, Contents=[{1}], ExpirableItems=[{2}], TransactionDate={3}]",
                            this.Identifier, contentsBuilder.ToString(), expirables, this.TransactionDate);
    }
}
