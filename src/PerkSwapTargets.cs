using System;
using System.Collections.Generic;
using System.Linq;

using Rebar.Util;

/// <summary>
/// A perk that swaps selected target types.
/// </summary>
public class PerkSwapTargets : Perk {

    // Dictionary of target IDs that indicates which to swap out
    private Dictionary<int, int> swaps;
    
    // Read the "styles" and "replacements" elements from the Belvaren.json.
    // One player should have [3, 1, 7] while the other has [82, 1, 4]
    // This defines the swap maps [3=>82, 1=>1, 7=>4] - target 3 is replaced with 82 etc.
    // The value elements should match (i.e. each is an array of ints that are the same size)
    // There is no point in swapping target 1, it doesn't do anything particurly interesting.    
    public PerkSwapTargets( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, false )
    {
        // The two lists pair up by index. For example, styles [3,1,7] with replacements [82,1,4]
        // maps 3 to 82, 1 to 1 and 7 to 4. Any missing list, empty list or count mismatch leaves
        // swaps null, and the perk then does nothing.
        var styleSwaps = dict.GetList( "styles" );
        var replacements = dict.GetList( "replacements" );

        if( styleSwaps == null || replacements == null || ( styleSwaps.Count == 0 ) || ( styleSwaps.Count != replacements.Count ) )
        {
            return;
        }

        int count = styleSwaps.Count;
        swaps = new Dictionary<int, int>();
        for( int i = 0; i < count; i++ )
        {
            // A repeated key keeps the last replacement given for it.
            int key = Convert.ToInt32( styleSwaps[i] );
            int value = Convert.ToInt32( replacements[i] );
            swaps[key] = value;
        }
    }
    
    public override void Activate( TargetSmashGame game ) {
        if( swaps == null )
        {
            return;
        }
        var targetTypes = Belvaren.Instance.TargetTypes;
        foreach( var item in swaps )
        {
            // Indices are checked against the target-type list at activation time, not at load.
            // Out-of-range pairs are skipped without a message.
            if( item.Value < 0 || item.Key < 0 || item.Value >= targetTypes.Count || item.Key >= targetTypes.Count )
            {
                // Skip invalid references.
            }
            else
            {
                game.AddTargetStyleOverride( targetTypes[item.Key], targetTypes[item.Value] );
            }
        }
    }

    public override void Deactivate( TargetSmashGame game )
    {
        if( swaps == null )
        {
            return;
        }
        var targetTypes = Belvaren.Instance.TargetTypes;
        foreach( var item in swaps )
        {
            // The same range check is used here, so only overrides that Activate could have added
            // are removed.
            if( item.Value < 0 || item.Key < 0 || item.Value >= targetTypes.Count || item.Key >= targetTypes.Count )
            {
                // Skip invalid references.
            }
            else
            {
                game.RemoveTargetStyleOverride( targetTypes[item.Key] );
            }
        }
    }
}
