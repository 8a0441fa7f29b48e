using System.Collections.Generic;

using Rebar.Util;

public class PerkDistortionEffect : Perk
{
    public PerkDistortionEffect( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true ) {
    }
    
    /// <summary>
    /// Only posts a notification with a null sender. Nothing is added to the gameplay events.
    /// </summary>
    public override void Activate( TargetSmashGame game ) {
        // There is no actual game effect of this perk at this time -
        //  it's just a visual effect, to convey that the time
        //  cycles have been changed.
        game.Events.PostNotification( "GameEventDistortionEffect", null );
    }
}
