using System;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// Yearly ranking of 30 teams, replayed with seeds from the season and player team so each result
/// can be reproduced, plus the opponent schedule built from it.
/// </summary>
public class Season
{
    /// <summary>
    /// Sorted with higher Power first; equal Power is broken by the lower previous Rank.
    /// </summary>
    private class RankedTeam : IComparable<RankedTeam>
    {
		/// The foundational power of a team --- It's its ranking strength score.
        public int Fundamental;
        public int Power;
        public int Rank;
        public Team Team;
        /// Constructor for class.
        public RankedTeam(int fundamentalPower, int rank, Team team)
        {
            Fundamental = fundamentalPower;
            Rank = rank;
            Team = team;
        }

        /// Doing a copy constructor from an old RankedTeam, to compare and the see new ranked team.
        public RankedTeam(RankedTeam old)
        {
            Fundamental = old.Fundamental;
            Rank = old.Rank;
            Team = old.Team;
        }

        /// Compare power levels for teams --- This comparison builds a complete order in the comparison.
        public int CompareTo(RankedTeam other)
        {
            if (other == null) { return 1; }
            else if (Power < other.Power) { return 1; }
            else if (Power > other.Power) { return -1; }
            else if (Rank > other.Rank) { return 1; }
            else if (Rank < other.Rank) { return -1; }
            else { return 0; }
        }
    }

	/// The length of a season (the actual games played before going into the playoffs).
    public const int SeasonLength = 29;
	/// The length of a playoffs - Amount of rounds played in the playoffs.
    public const int PlayoffLength = 4;
	/// The amount of cup series played in a single season.
    public const int ChampionshipLength = 1;
	/// A single season series, like a game. This is the fact that its one game to play for a season, not a best out of seven format.
    public const int SeasonSeriesLength = 1;
    /// <summary>
    /// Not used by the code in this class.
    /// </summary>
    public const int PlayoffSeriesLength = 5;
	/// Championship Cup Series --- This type of cup series is following the normal Stanley Cup Series best out of seven format.
	/// the winner of 4 out of 7, defeats the other team to win the Stanley Cup - hence the name "Stanley Cup Series".
    public const int ChampionshipCupSeriesLength = 7;
    /// Total sum of all series in a single season.
    public const int TotalLength = 34;

    /// Series index bounds of the season's parts as SeasonManager names them: the single games, the best-of-five playoffs, then the cup.
    public const int preSeasonStartIndex = 0;
    public const int regularSeasonStartIndex = SeasonLength;
    public const int regularSeasonEndIndex = SeasonLength + PlayoffLength - 1;
    public const int postSeasonEndIndex = TotalLength - 1;

    // Minimum of 4 regulars ranked higher then the first playoff team.
    private const int MinNormalTeamsBeforeFirstPlayoffTeam = 4;

    // Minimum of 2 regulars ranked between each playoff team (assuming there are enough regulars).
    private const int MinNormalTeamsBetweenPlayoffTeams = 2;

	// The automatic recalculation step in set up of fundemental values for teams.
    private const int StandardFundamentalMovementRange = 2;

	// When things are really big additional variation in the annual recalculations.
    private const int MeteoricFundamentalMovementRange = 10;

	// The variation of teams per season upon annual recalculations.
    private const int PerSeasonRandomMovementRange = 4;

    private int season;

    private RankedTeam[] teams;

    private Team playerTeam;

    /// This array holds all the team that the player could face.
    private Team[] regularSeasonGames;

    /// This array holds all the team that the player could face upon making it into the playoffs after the regular season games.
    private Team[] playoffGames;

    private Team[] allGames;

	/// Constructor for class, created and provides a new instance of it.
    public Season(int whichSeason, Team playerTeam, Season oldSeason = null)
    {
        if (whichSeason < 0) {
            throw new ArgumentOutOfRangeException("whichSeason", whichSeason,
                                                  "must not be negative");
        }
        else if (playerTeam == null) {
            throw new ArgumentNullException("playerTeam");
        }

        this.playerTeam = playerTeam;

        // An older season is cloned object by object so rolling forward never changes it. A later
        // oldSeason is ignored and the roll starts from season 0.
        if (oldSeason != null && oldSeason.season <= whichSeason) {
            // reset the teams and the season to the old state, before
            // rolling forward to the proper season (wheel-spinny rolls)
            teams = (RankedTeam[])oldSeason.teams.Clone();
            for (int i = 0; i < teams.Length; ++i) {
                teams[i] = new RankedTeam(teams[i]);
            }
            season = oldSeason.season;
        }
        else {
            teams = new[] {
                                // fundamental, rank, team
                                new RankedTeam(40, 0, Team.GetTeam(13)),
                                new RankedTeam(39, 1, Team.GetTeam(6)),
                                new RankedTeam(38, 2, Team.GetTeam(0)),
                                new RankedTeam(37, 3, Team.GetTeam(23)),
                                new RankedTeam(36, 4, Team.GetTeam(7)),
                                new RankedTeam(35, 5, Team.GetTeam(14)),
                                new RankedTeam(34, 6, Team.GetTeam(2)),
                                new RankedTeam(33, 7, Team.GetTeam(25)),
                                new RankedTeam(32, 8, Team.GetTeam(22)),
                                new RankedTeam(31, 9, Team.GetTeam(9)),
                                new RankedTeam(30, 10, Team.GetTeam(8)),
                                new RankedTeam(29, 11, Team.GetTeam(19)),
                                new RankedTeam(28, 12, Team.GetTeam(16)),
                                new RankedTeam(27, 13, Team.GetTeam(28)),
                                new RankedTeam(26, 14, Team.GetTeam(24)),
                                new RankedTeam(25, 15, Team.GetTeam(15)),
                                new RankedTeam(24, 16, Team.GetTeam(17)),
                                new RankedTeam(23, 17, Team.GetTeam(10)),
                                new RankedTeam(22, 18, Team.GetTeam(12)),
                                new RankedTeam(21, 19, Team.GetTeam(1)),
                                new RankedTeam(20, 20, Team.GetTeam(26)),
                                new RankedTeam(19, 21, Team.GetTeam(18)),
                                new RankedTeam(18, 22, Team.GetTeam(20)),
                                new RankedTeam(17, 23, Team.GetTeam(21)),
                                new RankedTeam(16, 24, Team.GetTeam(4)),
                                new RankedTeam(15, 25, Team.GetTeam(27)),
                                new RankedTeam(14, 26, Team.GetTeam(29)),
                                new RankedTeam(13, 27, Team.GetTeam(11)),
                                new RankedTeam(12, 28, Team.GetTeam(3)),
                                new RankedTeam(11, 29, Team.GetTeam(5))
             };
        }

        int[] scratchspace = new int[teams.Length];
        while (season < whichSeason) {
            // Reseeded each year from season and team id, so the same target season always gives
            // the same ranking whichever oldSeason started the roll.
            System.Random random = new System.Random(season + playerTeam.Identifier);
            ReorderTeamsForNextSeason(random, scratchspace);
        }

        // For example, season 2 with team id 5 gives seed 0.
        MakeGamesArrays(new System.Random(season * -3 + 1 + playerTeam.Identifier));
    }

	/// The amount of seasons that the player has played through so far.
    public int SeasonNumber
    {
        get { return season; }
    }

	/// the actual player team that is playing.
    public Team PlayerTeam
    {
        get { return playerTeam; }
    }

	/// array version of the game, where we have a RegularSeasonGame object to access the other team.
    public Team[] RegularSeasonGames
    {
        get { return regularSeasonGames; }
    }

	/// array version of the game, where we have a PlayoffGame object to access the other team.
    public Team[] PlayoffGames
    {
        get { return playoffGames; }
    }

	/// get the championship game. -1 - we get the last value to be able to see final opening round opponent with the last array value.
    public Team ChampionshipGame
    {
        get { return allGames[allGames.Length - 1]; }
    }

	/// array that constructs ALL of the games used/played through the entire season and the playoffs.
    public Team[] AllGames
    {
        get { return allGames; }
    }

    private void MakeGamesArrays(System.Random random)
    {
        // Assumes the player team is in the table; otherwise the copy overruns the 29-slot array.
        Team[] ranked = new Team[teams.Length - 1]; // we're going to take the player team out
        int n = 0;
        for (int i = 0; i < teams.Length; i++) {
            if (teams[i].Team != playerTeam) {
                ranked[n++] = teams[i].Team;
            }
        }

        regularSeasonGames = new Team[SeasonLength];
        playoffGames = new Team[PlayoffLength];
        allGames = new Team[TotalLength];

		// finds the first opponent in the other conference
		Team firstOtherConferenceOpponent = null;
		for (int i = 0; i < ranked.Length; ++i){
			if (ranked[i].Conference != playerTeam.Conference){
				firstOtherConferenceOpponent = ranked[i];
				break;
			}
		}

		// finds the first of the players conference oppponents 
        int playoffGamesAssigned = 0; int i2 = 0;
        // Expects at least four same-conference opponents; with fewer this loop runs past the end
        // of the list.
        while (playoffGamesAssigned < PlayoffLength) {
			if (ranked[i2].Conference == playerTeam.Conference){
	            // The strongest same-conference team fills the last playoff slot, so playoffs go
	            // from weakest to strongest.
	            playoffGames[(PlayoffLength - playoffGamesAssigned - 1)] = ranked[i2];
	            ++playoffGamesAssigned;
			}
			++i2;
        }

        Team[] specialTeams = new Team[playoffGames.Length + 1];
        Array.Copy(playoffGames, specialTeams, playoffGames.Length);
        specialTeams[playoffGames.Length] = firstOtherConferenceOpponent;

		for (int i = 0; i < specialTeams.Length; ++i){
			// Spaces the five special teams evenly: the step is 1+(29-5)/6=5, giving slots 4, 9,
			// 14, 19 and 24, with the other-conference team at 24.
			regularSeasonGames[(i + 1) * (1 + (regularSeasonGames.Length - specialTeams.Length) / (specialTeams.Length + 1)) - 1] = specialTeams[i];
		}

        // The remaining slots take non-special teams from the weakest upward, so the schedule gets
        // harder.
        int teamIndex = ranked.Length;
        for (int i = 0; i < SeasonLength; i++) {
			if (regularSeasonGames[i] != null){ continue; }	// skip the playoff game assignments.
			
			do {
            	teamIndex--;
			} while (teamIndex >= 0 && Array.Exists(specialTeams, t => t == ranked[teamIndex] ));
            regularSeasonGames[i] = ranked[teamIndex];
        }

        //Copy everything over to one single list.
		Array.Copy(regularSeasonGames, allGames, regularSeasonGames.Length);
        Array.Copy(playoffGames, 0, allGames, regularSeasonGames.Length, playoffGames.Length);
        // The championship opponent is the top other-conference team. If no such team exists, the
        // last entry is null.
        allGames[allGames.Length - 1] = firstOtherConferenceOpponent;
    }

	/// In the season or not.
    public static bool IsRegularSeason(int seriesIndex)
    {
        return seriesIndex < SeasonLength;
    }


	/// In the playoffs or not.
    public static bool IsPlayoffSeries(int seriesIndex)
    {
        // Series 29 to 32 are playoffs and 33 is the championship.
        return seriesIndex >= SeasonLength && seriesIndex < (SeasonLength + PlayoffLength);
    }

	/// In the cup anymore, we want to see if they won the Stanley Cup.
    public static bool IsChampionshipSeries(int seriesIndex)
    {
        return seriesIndex == SeasonLength + PlayoffLength;
    }

    public bool IsRegularSeasonSeriesAgainstPlayoffTeam(int seriesNumber)
    {
        // True when a regular-season opponent is one of the playoff or championship opponents.
        if (!IsRegularSeason(seriesNumber) || seriesNumber < 0) {
            return false;
        }
        Team validRegularSeasonSeriesTeam = allGames[seriesNumber];
        for (int i = SeasonLength; i < allGames.Length; i++) {
            if (validRegularSeasonSeriesTeam == allGames[i]) {
                return true;
            }
        }

        return false;
    }



	/// reorder the teams for next season, where the season iterator is incremented.
    private void ReorderTeamsForNextSeason(System.Random random, int[] scratch)
    {
        // Power starts at Fundamental so the first sort orders the table by last year's strength.
        season++;

        int teamsCount = teams.Length;
        for (int i = 0; i < teamsCount; i++) {
            teams[i].Power = teams[i].Fundamental;
        }
        Array.Sort(teams);

        for (int i = 0; i < teamsCount; i++) {
            int min, max;
            PickMinMax(i, StandardFundamentalMovementRange, out min, out max);
            // Each team's new Fundamental drifts within about two places of its neighbours'
            // values.
            scratch[i] = teams[i].Fundamental + random.Next(min, max + 1);
        }

        // 50% of the time one team makes a large jump of up to ten places; 15% of the time a
        // second, different team also does.
        int whim = random.Next(100);
        if (whim >= 50) {
            int whichTeam = random.Next(0, teams.Length);    // pick any team
            int min, max;
            PickMinMax(whichTeam, MeteoricFundamentalMovementRange, out min, out max);
            scratch[whichTeam] += random.Next(min, max + 1);

            if (whim >= 85) {
                int whichOtherTeam;
                do {
                    whichOtherTeam = random.Next(0, teams.Length);
                } while (whichOtherTeam == whichTeam);

                PickMinMax(whichOtherTeam, MeteoricFundamentalMovementRange, out min,
                           out max);
                scratch[whichOtherTeam] += random.Next(min, max + 1);
            }
        }

        // Yearly noise: teams in the top half get a wider downside, and teams in the bottom half a
        // wider upside, both scaled by distance from the middle.
        int halfTeams = teamsCount / 2;
        for (int i = 0; i < teamsCount; i++) {
            int min, max;
            PickMinMax(i, PerSeasonRandomMovementRange, out min, out max);

            // this teams rank affects the min and max
            if (teams[i].Rank < halfTeams) {
                // this team is a top-dog team, let it move less
                min -= (int)((float)((max - min) * (halfTeams - teams[i].Rank)) /
                             (float)(halfTeams * PerSeasonRandomMovementRange));
            }
            else {
                // this team is an underdog team, give it more potential for gains
                max += (int)((float)((max - min) * (teams[i].Rank - halfTeams)) /
                             (float)(halfTeams * PerSeasonRandomMovementRange));
            }

            // Power is only this year's sort key; the noise does not carry over into Fundamental.
            teams[i].Power = scratch[i] + random.Next(min, max + 1);
        }

        for (int i = 0; i < teamsCount; i++) {
            teams[i].Fundamental = scratch[i];
        }

        // Rank is reassigned from the final order, with 0 for the strongest.
        Array.Sort(teams);
        for (int i = 0; i < teamsCount; i++) {
            teams[i].Rank = i;
        }
    }

	/// Picking the min or max of the range of teams for next year. (Based on StandardFundemental/PerSeasonRandomMovement range).
    private void PickMinMax(int teamIndex, int rungsToMove, out int min, out int max)
    {
        int teamFundamentalPower = teams[teamIndex].Fundamental;

        // here, 'max' refers to max gain, but when applied to the power value
        // here, it is actually min(amount), since you can only subtract and not add
        int min_Max = teams[Mathf.Max(teamIndex - rungsToMove, 0)].Fundamental -
            Mathf.Min(teamIndex - rungsToMove, 0);
        min_Max -= teamFundamentalPower;
        if (min_Max == 0) {
            min_Max = 1;
        }
        ++min_Max;

        int max_Min = teams[Mathf.Min(teamIndex + rungsToMove,
                                      teams.Length - 1)].Fundamental -
            Mathf.Max(teamIndex - teams.Length + 3, 0);
        max_Min -= teamFundamentalPower;
        if (max_Min == 0) {
            max_Min = -1;
        }
        --max_Min;

        min = max_Min;
        max = min_Max;
    }

    /// 
    /// Returns the series number for the supplied rungIndex. While the number of
    /// rungs in the ladder matches the number of series in a season, the rung-to-series is
    /// not 1:1 because a bonus rung is inserted just before the end of every round which, if
    /// acheived, will gain the player an additional bonus series of competition in which interim
    /// rewards are multiplied by the rungIndex.
    /// 
    public static int LadderRungToSeriesNumber(int rungIndex, out bool finishedBonus)
    {
		// if they've already advanced into the playoffs.
        if (rungIndex >= SeasonLength + MinNormalTeamsBeforeFirstPlayoffTeam) {
            int bonusRungsPassed = rungIndex - SeasonLength -
                MinNormalTeamsBeforeFirstPlayoffTeam;
            int playoffSeriesOccurred = bonusRungsPassed / 2;
            finishedBonus = (bonusRungsPassed & 1) == 1;
            return SeasonLength + playoffSeriesOccurred;
        }

        finishedBonus = false;

        // Below that, rungs 8, 16, 24 and 32 are the bonus rungs of the four regular-season rounds
        // of seven. For example, rung 16 gives series 14 with the bonus finished.
        if (rungIndex > 31) {
            rungIndex -= 4;
            finishedBonus = rungIndex == 28;
        }
        else if (rungIndex > 23) {
            rungIndex -= 3;
            finishedBonus = rungIndex == 21;
        }
        else if (rungIndex > 15) {
            rungIndex -= 2;
            finishedBonus = rungIndex == 14;
        }
        else if (rungIndex > 7) {
            rungIndex -= 1;
            finishedBonus = rungIndex == 7;
        }
		
        return rungIndex;
    }

    /// 
    /// Returns the (suggested) ladder rung for a supplied series number. While the number of
    /// rungs in the ladder matches the number of series in a season, the series-to-rung is not
    /// 1:1 because a bonus rung is inserted just before the end of every round which, if
    /// acheived, will gain the player an additional bonus series of competition in which interim
    /// rewards are multiplied by the ladderRung.
    /// 
    /// If HasBonusGame(seriesNumber) returns true and finishedBonus is false, the returned rung
    /// is the one before the bonus rung.
    /// 
	/// This method is to see which level to display in the UI, where certain rounds need to be displayed.
    public static int SeriesNumberToLadderRung(int seriesNumber, bool finishedBonus)
    {
        int rung;
        if (seriesNumber < SeasonLength) {
            // One bonus rung is added for every seven series, for example series 14 gives rung 16.
            rung = seriesNumber + (seriesNumber / (SeasonLength / 4));
        }
        else {
            // For example, series 29 gives rung 34, which is 33 when the bonus is not finished
            // yet.
            rung = (((seriesNumber - SeasonLength) * 2) + 5 + SeasonLength);
        }

        if (!finishedBonus && HasBonusGame(seriesNumber)) {
            return rung - 1;
        }

        return rung;
    }

	/// return the bonus game, with the modulo for the season length. 
    public static bool HasBonusGame(int seriesNumber)
    {
        if (seriesNumber >= SeasonLength) {
            // playoff round
            return true;
        }

        // Series 7, 14, 21 and 28 carry bonus games, and every playoff series does too.
        return ((seriesNumber > 0) && ((seriesNumber % (SeasonLength / 4)) == 0));
    }
}
