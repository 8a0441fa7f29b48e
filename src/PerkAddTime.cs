/*
 * Adds time when the perk fires. Activate records the game's elapsed time at that moment along
 * with the configured amount, and the queued event later passes both to the period stats.
 */
using System.Collections.Generic;

using Rebar.Util;

public class PerkAddTime : Perk
{
    private float time;

    public PerkAddTime( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true ) {
        // A missing "time" entry gives 0, so the event adds nothing.
        time = dict.Get( "time", 0f );
    }
    
    public override void Activate( TargetSmashGame game ) {
        game.AddGameplayEvent( new AddTimeEvent( game.TimeElapsed, time ) );
    }

    private class AddTimeEvent : GameplayEvent {
        private float WhenTimeWasAdded;
        private float TimeAdded;
        public AddTimeEvent( float timeElapsed, float time ) {
            WhenTimeWasAdded = timeElapsed;
            TimeAdded = time;
        }
        public override void UpdateGameState( PeriodStats stats ) {
            stats.AddTime( WhenTimeWasAdded, TimeAdded );
        }
    }
}
