/*
 * Sets the puck on fire. Activate queues an event that marks the period stats as on fire. The perk
 * is instantaneous and has no Deactivate override.
 */
using System.Collections.Generic;

using Rebar.Util;

public class PerkIgnitePuck : Perk
{
    public PerkIgnitePuck( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true ) {
    }

    public override void Activate( TargetSmashGame game ) {
        game.AddGameplayEvent( new IgnitePuckEvent() );
    }
    
    private class IgnitePuckEvent : GameplayEvent {
        public IgnitePuckEvent() {
        }
        
        public override void UpdateGameState( PeriodStats stats ) {
            stats.OnFire = true;
        }
    }
}
