/*
 * Shifts the circle multiplier adjustment while the perk is active. Activate queues an event that
 * adds the configured amount to the stats, and Deactivate queues the negated amount so that the
 * two cancel.
 */
using System.Collections.Generic;

using Rebar.Util;

public class PerkAdjustCircleMultipliers : Perk
{
    private int adjustment;
    
    public PerkAdjustCircleMultipliers( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, false ) {
        adjustment = dict.Get( "adjustment", 1 );
    }
    
    public override void Activate( TargetSmashGame game ) {
        game.AddGameplayEvent( new AdjustCircleMultipliersEvent( adjustment ) );
    }
    
    public override void Deactivate( TargetSmashGame game ) {
        // The reverse event is queued only once the period is over; a deactivation during play
        // leaves the adjustment in place.
        if( game.PeriodOver ) {
            game.AddGameplayEvent( new AdjustCircleMultipliersEvent( -adjustment ) );
        }
    }
    
    private class AdjustCircleMultipliersEvent : GameplayEvent {
        private int adjustment;
        public AdjustCircleMultipliersEvent( int adjustment ) {
            this.adjustment = adjustment;
        }
        public override void UpdateGameState( PeriodStats stats ) {
            stats.MultiplierAdjustment += adjustment;
        }
    }
}
