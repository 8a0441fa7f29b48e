/*
 * Damages targets across all of the game's plays when the perk fires, each by the configured
 * "damage" amount, which defaults to 3.
 */
using System;
using System.Collections.Generic;

using Rebar.Util;

public class PerkBreakTargets : Perk
{
    public PerkBreakTargets( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true ) {

        damage = dict.Get( "damage", 3 );
    }
    
    public override void Activate( TargetSmashGame game ) {

        // Select targets from all active plays.
        var targetsToHit = new List<TargetInstance>();
        foreach( var play in game.AllPlays ) {
            foreach( var targetInstance in play.Targets ) {
                // Targets whose type style is negative are left out and take no damage.
                if( ! targetInstance.Target.Type.Style.IsNegative() ) {
                    targetsToHit.Add( targetInstance );
                }
            }
        }

        foreach( var targetToHit in targetsToHit ) {
            // Each target takes the damage at its own position.
            targetToHit.ReduceTargetHitPoints( damage, targetToHit.Position );
        }
    }

    private int damage;
}
