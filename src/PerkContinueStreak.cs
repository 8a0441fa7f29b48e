using System.Collections.Generic;

using Rebar.Util;

public class PerkContinueStreak : Perk
{
    public PerkContinueStreak( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true ) {
    }
    
    public override void Activate( TargetSmashGame game ) {
        // Streaks are read per period. In period 0 there is no earlier period, so nothing happens.
        if( game.CurrentPeriod > 0 ) {
            // The player must have gotten at least to the end of the
            //  period before this one to have a streak length to continue.

            // Starting period -- CurrentPeriod is 0-indexed, though.
            var lastPeriodInfo = game.GetPlayerInfo( game.ActivePlayerIndex, game.CurrentPeriod - 1 );
            // The streak is added on top of the current streak, not assigned. A previous streak of
            // 0 adds nothing.
            game.AddGameplayEvent( new IncreaseStreakEvent( lastPeriodInfo.CurrentStreakLength ) );
        }
    }
    
    /// <summary>
    /// This checks against NextPlayer and NextPeriod, not the active player and current period,
    /// because it runs before the period begins.
    /// </summary>
    public override string CheckUsage( Item item, TargetSmashGame game ) {
        if( game.GetPeriodsFinished( game.NextPlayer ) == 0 ) {
            return "This is the first period, so you don't have a streak to continue.";
        }
        if( game.GetPlayerInfo( game.NextPlayer, game.NextPeriod - 1 ).CurrentStreakLength == 0 ) {
            return "You didn't have a streak at the end of the last period.";
        }
        return null;
    }
}

/// <summary>
/// Additive streak change, shared with PerkStartingStreak.
/// </summary>
public class IncreaseStreakEvent : GameplayEvent {

    private int lengthToAdd;

    public IncreaseStreakEvent( int length ) {
        lengthToAdd = length;
    }

    public override void UpdateGameState( PeriodStats stats ) {
        stats.CurrentStreakLength += lengthToAdd;
    }
}
