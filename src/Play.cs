using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// Represents a play (one or more targets running on the same set of movements) running on the field.
/// These are purely data objects created by Belvaren, and do not handle actually presenting or playing the
/// plays.
/// </summary>
public sealed class Play {
    /// <summary>
    /// Duration is at least 1, whatever the data says.
    /// </summary>
    public readonly int Duration;
    public readonly IEnumerable<Target> Targets;
    public readonly bool RequiresFire;
    public readonly bool DisabledWithShield;
    
    public static Play CreatePlay( int index, Dictionary<string,object> info, Belvaren belvaren )
    {
        // Parse all the data out of the dictionary.
        int duration = Math.Max( 1, info.Get( "duration", 1 ) );
        // The ID lists may be arrays or comma-separated strings, which is why a separator is
        // passed.
        var movementObjs = info.GetList( "movementIDs", ',' );
        var typeObjs = info.GetList( "targetIDs", ',' );
        if( movementObjs == null || movementObjs.Count == 0 )
        {
            Debug.LogError( "No movements defined for play at index " + index );
            return null;
        }
        if( typeObjs == null || typeObjs.Count == 0 )
        {
            Debug.LogError( "No types defined for play at index " + index );
            return null;
        }
        // Build targets out of the defined types.
        var allMovements = belvaren.TargetMovements;
        var movements = new TargetMovement[movementObjs.Count];
        for( int i = 0; i < movements.Length; i++ ) {
            // An out-of-range ID logs and falls back to entry 0 instead of failing. The fallback
            // throws if the source list is empty.
            movements[i] = ObjectAtIndex( allMovements, movementObjs[i], index );
        }
        var allTypes = belvaren.TargetTypes;
        var types = new TargetType[ typeObjs.Count ];
        for( int i = 0; i < types.Length; i++ ) {
            types[i] = ObjectAtIndex( allTypes, typeObjs[i], index );
        }
        if( movements.Length != types.Length ) {
            Debug.LogWarning( "Mismatched movement and type count for play at index " + index );
        }
        // With mismatched counts, the extra movements or types are ignored. For example, 3
        // movements and 2 types give 2 targets.
        int n = Math.Min( movements.Length, types.Length );
        var targetList = new List<Target>();
        for( int i = 0; i < n; i++ ) {
            targetList.Add( new Target( types[i], movements[i] ) );
        }
        // Flags are stored as numbers in the data. Any nonzero value means true.
        bool requireFire = info.Get( "requireFire", 0 ) != 0;
        bool disableWithShield = info.Get( "disableWithShield", 0 ) != 0;
        return new Play( duration, targetList.ToArray(), requireFire, disableWithShield );
    }

    private static T ObjectAtIndex<T>( List<T> allObjects, object indexObj, int parentIndex ) {
        int index = Convert.ToInt32( indexObj );
        if( index < 0 || index >= allObjects.Count ) {
            Debug.LogWarning( "Invalid " + typeof( T ) + " (" + indexObj + ") at index " + parentIndex );
            index = 0;
        }
        return allObjects[index];
    }

    public Play( int duration, Target[] targets, bool requiresFire, bool disabledWithShield )
    {
        Duration = duration;
        // A null targets array becomes an empty one, so Targets is never null.
        Targets = targets ?? new Target[0];
        RequiresFire = requiresFire;
        DisabledWithShield = disabledWithShield;
    }
    
    /// <summary>
    /// Determine if this play can be run at a given moment.
    /// </summary>
    /// <param name="onFire"></param>
    /// <param name="hasArmor"></param>
    /// <returns></returns>
    public bool IsValid( bool onFire, bool hasArmor ) {
        // Fire-only plays need the puck on fire. Shield-disabled plays are excluded while armor is
        // active.
        return ( ! RequiresFire || onFire ) &&
               ( ! DisabledWithShield || ! hasArmor );
    }

    /// <summary>
    /// Get a string description of this play, safe for serialization.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
        var targetList = string.Join( ",", Targets.Select( t => t.ToString() ).ToArray() );
        return string.Format( "[Play: Duration={0}, RequiresFire={1}, DisabledWithShield={2}, Targets=[{3}]]",
            Duration, RequiresFire, DisabledWithShield, targetList );
    }
}
