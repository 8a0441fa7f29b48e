using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Relative change to the streak needed for fire. For example, an adjustment of 2 followed by
/// deactivation queues +2 and then -2.
/// </summary>
public class PerkAdjustStreakForFire : Perk
{
    private int adjustment;
    
    public PerkAdjustStreakForFire( Dictionary<string,object> dict, Evaluator evaluator ) : base( dict, evaluator, false ) {

        // A positive adjustment gives a "bonus" to the streak length required
        //  to catch the puck on fire.
        // An adjustment of 0 (the default) restores the normal streak length.
        // A negative adjustment effectively increases the streak-length requirement.
        adjustment = dict.Get( "adjustment", 0 );
    }
    
    public override void Activate( TargetSmashGame game ) {
        game.AddGameplayEvent( new AdjustStreakForFireEvent( adjustment ) );
    }
    
    public override void Deactivate( TargetSmashGame game ) {
        // As with circle multipliers, the undo is only queued at period end.
        if( game.PeriodOver ) {
            game.AddGameplayEvent( new AdjustStreakForFireEvent( -adjustment ) );
        }
    }
    
    private class AdjustStreakForFireEvent : GameplayEvent {
        private int adjustment;
        public AdjustStreakForFireEvent( int adjustment ) {
            this.adjustment = adjustment;
        }
        public override void UpdateGameState( PeriodStats stats ) {
            stats.StreakLengthForPuckToStartOnFire -= adjustment;
        }
    }
}
