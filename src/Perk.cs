using System;
using System.Collections.Generic;
using UnityEngine;

using Rebar.Util;

// A Perk is a particular type of item that the player can carry/equip.  Equipping
//  and unequipping a perk performs different game behaviors depending upon the
//  specific type of perk.
public abstract class Perk
{
    /// <summary>
    /// Instantaneous perks ignore any "deactivation" list, so CheckDeactivated always returns false
    /// for them.
    /// </summary>
    protected Perk( Dictionary<string, object> dict, Evaluator evaluator, bool instantaneous ) {
        Instantaneous = instantaneous;

        var activations = dict.GetList( "activation" );
        if( activations == null  ||  activations.Count == 0 ) {
            // If the perk does not define any activation conditions, it is
            //  activated at the beginning of the first period.
            activationConditions = new PerkTiming[] { new PerkTiming( PerkTiming.Event.PeriodStart ) };
        } else {
            // The array is sized for every entry, then trimmed to the entries that are
            // dictionaries.
            activationConditions = new PerkTiming[ activations.Count ];
            int i=0;
            foreach( var activationObj in activations ) {
                if( activationObj is Dictionary<string,object> ) {
                    activationConditions[i++] = new PerkTiming( (Dictionary<string,object>)activationObj, evaluator );
                }
            }
            Array.Resize( ref activationConditions, i );
        }
        if( ! instantaneous ) {
            var deactivations = dict.GetList( "deactivation" );
            if( deactivations != null  &&  deactivations.Count > 0 ) {
                // Without deactivation entries the array stays null. A non-instantaneous perk then
                // never deactivates through timing events.
                deactivationConditions = new PerkTiming[ deactivations.Count ];
                int i = 0;
                foreach( var deactivationObj in deactivations ) {
                    if( deactivationObj is Dictionary<string, object> ) {
                        deactivationConditions[i++] = new PerkTiming( (Dictionary<string,object>)deactivationObj, evaluator );
                    }
                }
                Array.Resize( ref deactivationConditions, i );
            }
        }
    }
    
    /// <summary>
    /// Whether this perk is instantaneous.
    /// </summary>
    public bool Instantaneous;
    
    private PerkTiming[] activationConditions;
    private PerkTiming[] deactivationConditions;

    /// <summary>
    /// Checks to see if the given timing event activates this perk.
    /// </summary>
    /// <param name="timingEvent"></param>
    /// <param name="game"></param>
    /// <returns>yes if this perk has just activated</returns>
    public bool CheckActivated( PerkTiming.Event timingEvent, TargetSmashGame game ) {
        // Any single matching condition activates the perk, so the conditions are ORed.
        foreach( var activationCondition in activationConditions ) {
            if( activationCondition.Check( timingEvent, game ) ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks to see if the given timing event deactivates this perk.
    /// </summary>
    /// <param name="timingEvent"></param>
    /// <param name="game"></param>
    /// <returns></returns>
    public bool CheckDeactivated( PerkTiming.Event timingEvent, TargetSmashGame game ) {
        if( deactivationConditions == null ) {
            return false;
        }
        foreach( var deactivationCondition in deactivationConditions ) {
            if( deactivationCondition.Check( timingEvent, game ) ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This method performs the actual behavior of this perk when
    /// it activates.
    /// </summary>
    public abstract void Activate( TargetSmashGame game );
    
    /// <summary>
    /// Returns a player-facing reason why the perk can't be used now, or null when it can be used.
    /// </summary>
    public virtual string CheckUsage( Item item, TargetSmashGame game ) {
        return null;
    }

    /// <summary>
    /// This method performs the actual behavior of this perk when
    /// it deactivates.
    /// </summary>
    public virtual void Deactivate( TargetSmashGame game ) { // default is no-op
    }

    // A perk factory.
    public static Perk MakePerk( Dictionary<string,object> dictionary, Evaluator evaluator ) {
        // A missing or unknown type logs and returns null. MakePerks drops those entries.
        string type = dictionary.Get( "type", string.Empty );
        switch( type ) {
            case "addTime":
                return new PerkAddTime( dictionary, evaluator );
            case "changeValue":
                return new PerkOverrideBelvaren( dictionary, evaluator );
            case "ignitePuck":
                return new PerkIgnitePuck( dictionary, evaluator );
            case "adjustStreakForFire":
                return new PerkAdjustStreakForFire( dictionary, evaluator );
            case "adjustCircleMultipliers":
                return new PerkAdjustCircleMultipliers( dictionary, evaluator );
            case "breakTargets":
                return new PerkBreakTargets( dictionary, evaluator );
            case "distortionEffect":
                return new PerkDistortionEffect( dictionary, evaluator );
            case "activateArmor":
                return new PerkActivateArmor( dictionary, evaluator );
            case "continueStreak":
                return new PerkContinueStreak( dictionary, evaluator );
            case "swapTargets":
                return new PerkSwapTargets( dictionary, evaluator );
            case "adjustFireMultiplier":
                return new PerkAdjustFireMultiplier( dictionary, evaluator );
            case "startingStreak":
                return new PerkStartingStreak( dictionary, evaluator );
            default:
                // unknown type
                Debug.Log( "Unknown perk type: \"" + type + "\"" );
                return null;
        }
    }
    
    public static Perk[] MakePerks( List<object> perksDicts, Evaluator expressionValidator ) {
        if( perksDicts == null ) {
            return new Perk[0];
        }
        var perksList = new List<Perk>( perksDicts.Count );
        foreach( var dictObj in perksDicts ) {
            // A non-dictionary entry becomes null here and is passed on to MakePerk as null.
            var dict = dictObj as Dictionary<string, object>;
            Perk perk = MakePerk( dict, expressionValidator );
            if( perk != null ) {
                perksList.Add( perk );
            }
        }
        return perksList.ToArray();
    }
}
