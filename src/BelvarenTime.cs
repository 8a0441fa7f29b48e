/*
 * Identifies a point in play by six integer counters: season, series, game within the series,
 * period, shot and player level. Values compare by value. The save-based constructors read the
 * season data and the player's experience. The constructor that takes a Game also reads period and
 * shot from it, then lets that game rewrite any counter through ref arguments; the other takes
 * period and shot as arguments. Equals, the hash and both operators use all six fields.
 */
using System;

/// <summary>
/// Represents a single moment in time in game play
/// </summary>
public struct BelvarenTime
{
	public readonly int Season;
	public readonly int Series;
	public readonly int Game;
	public readonly int Period;
	public readonly int Shot;
	public readonly int Level;
	
	public BelvarenTime(int season, int series, int game, int period, int shot, int level)
	{
		Season = season;
		Series = series;
		Game = game;
		Period = period;
		Shot = shot;
		Level = level;
	}
	
	public BelvarenTime(SaveGame saveGame, Game game)
	{
		SeasonData seasonData = saveGame.GameData.Season;
		this.Season = seasonData.SeasonNumber;
		this.Series = seasonData.SeriesNumber;
		// The game counter is the number of games already decided in the current series; for
		// example, 2 wins and 1 loss give 3.
		this.Game = seasonData.CurrentSeries.Wins + seasonData.CurrentSeries.Losses;
		// Experience is truncated to an int before the level lookup.
		this.Level = ExperienceManager.LevelForExperience((int)saveGame.GameData.PlayerAttributes.Experience);
		if (game != null) {
			// Period and shot are set before the override call, so the game sees every counter and
			// may replace any of them.
			this.Period = game.PeriodsFinished;
			this.Shot = game.ShotsThisPeriod;
			
			// allow game to override any of the above
			game.OverrideBelvarenTime(ref Season, ref Series, ref Game, ref Period, ref Shot, ref Level);
		}
		else {
			this.Period = 0;
			this.Shot = 0;
		}
	}
	
	public BelvarenTime(SaveGame saveGame, int period = 0, int shot = 0)
	{
		SeasonData seasonData = saveGame.GameData.Season;
		this.Season = seasonData.SeasonNumber;
		this.Series = seasonData.SeriesNumber;
		this.Game = seasonData.CurrentSeries.Wins + seasonData.CurrentSeries.Losses;
		this.Period = period;
		this.Shot = shot;
		this.Level = ExperienceManager.LevelForExperience((int)saveGame.GameData.PlayerAttributes.Experience);
	}
	
	/// <summary>
	/// Every counter is int.MaxValue, and a new value is built on each access.
	/// </summary>
	public static BelvarenTime DistantFuture { get { return new BelvarenTime(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue); } }
	
	public override bool Equals(object obj)
	{
		if(obj == null) return false;
        if(obj is BelvarenTime){
            return Equals((BelvarenTime)obj);
        }
        return false;
	}
	
	public bool Equals(BelvarenTime o)
	{
		return Season == o.Season && Series == o.Series && Game == o.Game && Period == o.Period && Shot == o.Shot && Level == o.Level;
	}
	
	public override int GetHashCode()
	{
		// Folds the six fields in base 13. For example, (1,2,3,0,0,0) gives
		// ((((1*13+2)*13+3)*13)*13)*13 = 435006. Values that are Equal always hash alike, because
		// the same fields feed both.
		return ((((Season * 13 + Series) * 13 + Game) * 13 + Period) * 13 + Shot) * 13 + Level;
	}
	
	public override string ToString()
	{
		return string.Format("[BelvarenTime: Season:{0}, Series:{1}, Period:{2}, Game:{3}, Shot:{4}, Level:{5}]", Season, Series, Period, Game, Shot, Level);
	}
	
	public static bool operator ==(BelvarenTime a, BelvarenTime b)
	{
		return a.Equals(b);
	}
	
	public static bool operator !=(BelvarenTime a, BelvarenTime b)
	{
		return !a.Equals(b);
	}
}
