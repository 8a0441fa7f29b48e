/*
 * Steps through a PlayCollection one shot at a time. Each BeginShot starts the next ActivePlay
 * when there is none yet or the current one is done, then spends one of its shots. Plays are
 * picked by index, or drawn from a seeded generator for RandomOrder collections.
 */
using System;

using Rebar.Util;

public class ActivePlayCollection {
	public ActivePlayCollection(PlayCollection plays) {
		this.Plays = plays;
	}
	
	public PlayCollection Plays { get; private set; }
	
	public ActivePlay CurrentPlay { get; private set; }
	
	private int PlayIndex = 0;
	
	private System.Random Random;
	
	public void Start(TargetSmashGame game) {
		if(Plays == null || Random != null || Plays.PlayOrder != PlayCollectionType.RandomOrder)
			return;
		
		SeasonData season = game.SaveGame.GameData.Season;
		// The seed mixes season, series, game, period and team, so the same period repeats the
		// same random play order.
		int seed = season.SeasonNumber ^ season.SeriesNumber ^ season.CurrentSeries.GameNumber 
			^ game.CurrentPeriod ^ game.SaveGame.GameData.PlayerTeamIdentifier;
		
		Random = new System.Random(seed);
	}
	
	public void BeginShot(TargetSmashGame game) {
		if(CurrentPlay == null || CurrentPlay.IsDone) {
			if(CurrentPlay != null)
				PlayIndex++;
			var nextPlay = Plays == null ? null : Plays.PlayOrder == PlayCollectionType.Sequential ? 
				Plays.GetPlay(ref PlayIndex, game.IsPuckOnFire, game.CurrentArmor != PeriodStats.ArmorType.NoArmor) :  
				Plays.GetPlay(Random, CurrentPlay == null ? null : CurrentPlay.Play, game.IsPuckOnFire, game.CurrentArmor != PeriodStats.ArmorType.NoArmor);
			// When no play is found, the current play is repeated, or a fallback Play is built if
			// none has run yet, so CurrentPlay is never null here.
			if(nextPlay == null) {
				UnityEngine.Debug.LogError("Could not find next play at looping index "+PlayIndex+" in collection "+new BelvarenTime(game.SaveGame, game));
				if(CurrentPlay != null)
					nextPlay = CurrentPlay.Play;
				else
					nextPlay = new Play(1, null, false, false);
			}
			CurrentPlay = new ActivePlay(nextPlay);
			CurrentPlay.Start(game);
		}
		
		CurrentPlay.BeginShot();
	}
}
