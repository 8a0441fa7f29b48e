/*
 * Holds a named override while the perk is active. Activate registers this perk with the game, and
 * Deactivate removes it.
 */
using System.Collections.Generic;

using Rebar.Util;

public class PerkOverrideBelvaren : Perk
{
    public BelvarenOverride BelvarenOverride { get; private set; }

    public PerkOverrideBelvaren( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, false ) {
        var name = dict.Get( "name", string.Empty );
        // Without a "value" entry, the name string itself is used as the value.
        var value = dict.Get( "value", name );
        BelvarenOverride = new BelvarenOverride( name, value, evaluator );
    }
    
    public override void Activate( TargetSmashGame game ) {
        game.AddBelvarenOverride( this );
    }
    
    public override void Deactivate( TargetSmashGame game ) {
        game.RemoveBelvarenOverride( this );
    }
}
