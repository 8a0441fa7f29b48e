using System.Collections.Generic;

using Rebar.Util;

/// <summary>
/// Unlike the other adjustment perks, this sets FireMultiplier absolutely instead of adding to it.
/// Deactivation restores 2 rather than a previous value.
/// </summary>
public class PerkAdjustFireMultiplier : Perk
{
    private int adjustment;

    public PerkAdjustFireMultiplier( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, false ) {

        // The adjustment becomes the fire multiplier outright (stats.FireMultiplier is set to it,
        //  not added to); the default is 2, the normal fire multiplier.
        adjustment = dict.Get( "adjustment", 2 );
    }
    
    public override void Activate( TargetSmashGame game ) {
        game.AddGameplayEvent( new AdjustFireMultiplier( adjustment ) );
    }
    
    public override void Deactivate( TargetSmashGame game ) {
        if( game.PeriodOver ) {
            // If another perk changed FireMultiplier as well, this still resets it to 2.
            game.AddGameplayEvent( new AdjustFireMultiplier( 2 ) ); // Default value is 2.
        }
    }

    private class AdjustFireMultiplier : GameplayEvent {

        private int adjustment = 2;
        
        public AdjustFireMultiplier( int multiplierAdjustment ) {
            adjustment = multiplierAdjustment;
        }

        public override void UpdateGameState( PeriodStats stats ) {
            stats.FireMultiplier = adjustment;
        }
    }
}
