using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class PerkTiming {
    public enum Event {
        BeforePeriodStart,
        PeriodStart,
        GoalScored,
        GoalNotScored,
        TargetHit
    }

    public PerkTiming( Dictionary<string, object> dict, Evaluator evaluator ) {
        // Missing "event" means period start. An unrecognized name logs and leaves TimingEvent at
        // the enum default, which is BeforePeriodStart.
        string eventStr = dict.Get( "event", "periodStart" );
        switch( eventStr ) {
            case "beforePeriodStart":
                TimingEvent = Event.BeforePeriodStart;
                break;
            case "periodStart":
                TimingEvent = Event.PeriodStart;
                break;
            case "goal":
                TimingEvent = Event.GoalScored;
                break;
            case "goalNotScored":
                TimingEvent = Event.GoalNotScored;
                break;
            case "targetHit":
                TimingEvent = Event.TargetHit;
                break;
            default:
                Debug.Log( "Unrecognized timing event name " + eventStr );
                break;
        }
        
        // The default value for a condition is true (any nonzero value will evaluate as so).
        const string trueExpression = "1";
        // The condition is converted to RPN once, so Check only evaluates it.
        string expression = dict.Get( "condition", trueExpression );
        
        // Convert the expression to RPN ahead of time.
        rpnConditionExpression = Evaluator.ConvertInfixToRPN( expression );
        
        // Validate the expression.
        double result;
        bool isConstantResult;
        // An invalid condition nulls the expression and leaves enabled false, so this timing never
        // fires.
        if( ! evaluator.Validate( rpnConditionExpression, out result, out isConstantResult ) ) {
            Debug.LogWarning( "Invalid condition: \"" + expression + "\"" );
            this.rpnConditionExpression = null;
        } else if( isConstantResult ) {
            // A constant result of zero is false, anything nonzero is true.
            enabled = ( result != 0 );
            // Constant conditions are folded into enabled. For example, "0" never fires and "2"
            // always fires, without any evaluation at check time.
            this.rpnConditionExpression = null;
        }
    }
    
    /// <summary>
    /// Used for the default period-start activation when a perk lists no conditions.
    /// </summary>
    public PerkTiming( Event timingEvent ) {
        // Timing that always activates the perk.
        TimingEvent = timingEvent;
        enabled = true;
    }

    public Event TimingEvent { get; private set; }
    
    /// <summary>
    /// A live expression is evaluated against the game's evaluator each time. Otherwise the
    /// precomputed enabled flag decides.
    /// </summary>
    public bool Check( Event timingEvent, TargetSmashGame game ) {
        if( TimingEvent != timingEvent ) {
            return false;
        }
        // Fast-out on wrong type of timing because events of the wrong type aren't uncommon.
        return ( rpnConditionExpression != null &&
            ( NumberUtil.IsNonZero( game.Evaluator.Evaluate( rpnConditionExpression ) ) ) )
            || ( this.rpnConditionExpression == null && enabled );
    }
    
    private string rpnConditionExpression;
    private bool enabled;
}
