/*
 * Keeps one cached Season and rebuilds it only when the requested season number or player team
 * changes, with the team compared by reference. Season and series positions are also turned into
 * game counts, where each series is worth 1, 5 or 7 games by phase.
 */
using UnityEngine;

public class SeasonManager
{
#region Properties
	static Season cachedSeason;
#endregion Properties

#region Public Methods
	public static Season GetSeason(Team team, int seasonNumber)
    {
		if(cachedSeason == null || cachedSeason.SeasonNumber != seasonNumber || !object.ReferenceEquals(cachedSeason.PlayerTeam, team)){
			// The previous cached season, which is null on the first call, is handed to the new
			// one.
			cachedSeason = new Season(seasonNumber, team, cachedSeason);
		}
		return cachedSeason;
	}
	
	public static Season GetSeason(SaveGame game){
		return GetSeason(Team.GetTeam(game.GameData.PlayerTeamIdentifier), game.GameData.Season.SeasonNumber);
	}
	
	public static int SeriesLengthForSeriesIndex(int seriesIndex){
		if(seriesIndex < (Season.regularSeasonStartIndex-Season.preSeasonStartIndex)){
			return 1;
		}else if(seriesIndex < ((Season.regularSeasonEndIndex-Season.preSeasonStartIndex) + 1)){
			return 5;
		}
		return 7;
	}
	
	public static int CountGames(int season, int series, int nextSeason, int nextSeries){
		// Counting after nextSeries-1 includes nextSeries itself, so the games before nextSeries
		// are excluded.
		int remainingGamesInSeries = CountGamesAfterSeries(series);
		int nextSeasonRemainingGamesInSeries = CountGamesAfterSeries(nextSeries-1);
		if(season < nextSeason){
			int gamesPerSeason = 56;
			// Each full season in between counts 56 games, plus the rest of this season and the
			// games in the next season before nextSeries.
			return (gamesPerSeason * (nextSeason - season - 1)) + remainingGamesInSeries + (gamesPerSeason - nextSeasonRemainingGamesInSeries);
		}else{
			// Within one season the difference is clamped, so a target earlier than the current
			// series gives 0.
			return Mathf.Max(0, remainingGamesInSeries - nextSeasonRemainingGamesInSeries);
		}
	}
#endregion Public Methods

#region Private Methods
	static int CountGamesAfterSeries(int series){
		int gamesRemaining = 0;
		int seriesIterator = series + 1;
		//Pre-season
		if(seriesIterator < Season.regularSeasonStartIndex){
			gamesRemaining += (Season.regularSeasonStartIndex - seriesIterator) * 1;
			seriesIterator = Season.regularSeasonStartIndex;
		}
		// Rebasing the iterator onto each phase keeps every later comparison relative to that
		// phase's start.
		seriesIterator -= Season.regularSeasonStartIndex;
		//Regular season
		if(seriesIterator < ((Season.regularSeasonEndIndex - Season.regularSeasonStartIndex)+1)){
			gamesRemaining += (((Season.regularSeasonEndIndex - Season.regularSeasonStartIndex)+1) - seriesIterator) * 5;
			seriesIterator = ((Season.regularSeasonEndIndex - Season.regularSeasonStartIndex)+1);
		}
		seriesIterator -= ((Season.regularSeasonEndIndex - Season.regularSeasonStartIndex)+1);
		//Post-season
		if(seriesIterator < ((Season.postSeasonEndIndex - Season.regularSeasonEndIndex))){
			gamesRemaining += ((Season.postSeasonEndIndex - Season.regularSeasonEndIndex)-seriesIterator) * 7;
		}
		return gamesRemaining;
	}
#endregion Private Methods	
}
