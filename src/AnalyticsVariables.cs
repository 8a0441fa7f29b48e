/*
 * Sends integer player variables to two places: the analytics backend, through
 * Analytics.GetAnalytics().SetVariableI, and the local evaluator store, through
 * EvaluatorVariables.Instance.SetVariable. Every public static method has the same shape. It asks
 * LocalVariableCache.Instance.ShouldSend about a fixed numeric id and the new value, and only when
 * that returns true does it send the id, a fixed variable name, the value and a reason code, then
 * store the same value under the same name for the evaluator. Each variable has two methods that
 * differ only in the reason they pass, CLOUD_DATA_RESET or GAMEPLAY. The class keeps no state of
 * its own; everything it touches lives in the three singletons it calls.
 */
using UnityEngine;

using Rebar;
using Rebar.Analytics;
using Rebar.Util;

/// <summary>
/// Helper class to send variables of specifiec types up to the analytics backend.
/// </summary>
public class AnalyticsVariables
{
	/// <summary>
	/// Set the games_played variable.
	/// </summary>
	public static void SetGames_playedBecauseCloudDataReset(int value)
	{
	    // The gate receives only the id 7UL and the value, not the reason. When it returns false,
	    // neither the backend nor the evaluator store is touched for this call.
	    if( LocalVariableCache.Instance.ShouldSend( 7UL, value ) )
	    {	
		    // The numeric id and the string name travel together. Changing either one here means
		    // changing the id in the ShouldSend check above and the name in the evaluator call
		    // below, or the stores will disagree about which variable this is.
		    Analytics.GetAnalytics().SetVariableI( 7UL, "games_played", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // This runs after the analytics call, so if SetVariableI throws, the evaluator store
		    // keeps its previous value. The int is converted by an explicit cast to VariableValue
		    // before it is stored under games_played.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("games_played", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the games_played variable.
	/// </summary>
	public static void SetGames_playedBecauseGameplay(int value)
	{
	    // Same id 7UL as the cloud-reset variant. For example, SetGames_playedBecauseGameplay(5)
	    // asks ShouldSend(7, 5) and, on true, reports 5 with the GAMEPLAY reason instead.
	    if( LocalVariableCache.Instance.ShouldSend( 7UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 7UL, "games_played", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("games_played", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the level variable.
	/// </summary>
	public static void SetLevelBecauseCloudDataReset(int value)
	{
	    // For level the id is 21UL. SetLevelBecauseCloudDataReset(3) checks ShouldSend(21, 3) and,
	    // if allowed, sends 21, "level", 3 and the CLOUD_DATA_RESET code.
	    if( LocalVariableCache.Instance.ShouldSend( 21UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 21UL, "level", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("level", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the level variable.
	/// </summary>
	public static void SetLevelBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 21UL, value ) )
	    {	
		    // The reason enum is cast to int because SetVariableI takes the reason as an integer
		    // here. This argument is the only thing separating the gameplay path from the
		    // cloud-reset path above.
		    Analytics.GetAnalytics().SetVariableI( 21UL, "level", value, (int)Players.Reason.GAMEPLAY); 
		    // The evaluator key is the same string passed to the backend, so anything reading
		    // level from EvaluatorVariables sees the value just sent.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("level", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_balance variable.
	/// </summary>
	public static void SetPremium_currency_balanceBecauseCloudDataReset(int value)
	{
	    // The id 417UL is checked before GetAnalytics is called, so a value the gate rejects never
	    // reaches the analytics object.
	    if( LocalVariableCache.Instance.ShouldSend( 417UL, value ) )
	    {	
		    // The value is passed as given, with no range check; negative or zero values reach
		    // both the backend and the evaluator unchanged whenever the gate allows them.
		    Analytics.GetAnalytics().SetVariableI( 417UL, "premium_currency_balance", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_balance", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_balance variable.
	/// </summary>
	public static void SetPremium_currency_balanceBecauseGameplay(int value)
	{
	    // For equal arguments this method and its cloud-reset twin ask the cache exactly the same
	    // question, ShouldSend(417, value). Only what happens afterwards differs.
	    if( LocalVariableCache.Instance.ShouldSend( 417UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 417UL, "premium_currency_balance", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_balance", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_spent variable.
	/// </summary>
	public static void SetPremium_currency_spentBecauseCloudDataReset(int value)
	{
	    // premium_currency_spent uses id 418UL. The id appears in the gate and the send, and the
	    // name appears in the send and the evaluator store, so all four must stay consistent.
	    if( LocalVariableCache.Instance.ShouldSend( 418UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 418UL, "premium_currency_spent", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_spent", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_spent variable.
	/// </summary>
	public static void SetPremium_currency_spentBecauseGameplay(int value)
	{
	    // Example: SetPremium_currency_spentBecauseGameplay(40) calls ShouldSend(418, 40), then
	    // SetVariableI(418, "premium_currency_spent", 40, (int)GAMEPLAY), then stores 40 under the
	    // same name for the evaluator.
	    if( LocalVariableCache.Instance.ShouldSend( 418UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 418UL, "premium_currency_spent", value, (int)Players.Reason.GAMEPLAY); 
		    // This is skipped whenever the gate returns false, so the evaluator copy is updated
		    // only together with a backend send, never on its own.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_spent", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_offer variable.
	/// </summary>
	public static void SetPremium_currency_offerBecauseCloudDataReset(int value)
	{
	    // premium_currency_offer is keyed by 419UL here and in the send below. A mismatch between
	    // the two ids would let the gate approve one variable while another is reported.
	    if( LocalVariableCache.Instance.ShouldSend( 419UL, value ) )
	    {	
		    // CLOUD_DATA_RESET marks this send as coming from restored cloud data rather than from
		    // play; the backend receives that code as its fourth argument.
		    Analytics.GetAnalytics().SetVariableI( 419UL, "premium_currency_offer", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_offer", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_offer variable.
	/// </summary>
	public static void SetPremium_currency_offerBecauseGameplay(int value)
	{
	    // The gameplay variant repeats the 419UL gate. A caller picks the method by reason; the
	    // value handling is identical.
	    if( LocalVariableCache.Instance.ShouldSend( 419UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 419UL, "premium_currency_offer", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_offer", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_iap variable.
	/// </summary>
	public static void SetPremium_currency_iapBecauseCloudDataReset(int value)
	{
	    // premium_currency_iap uses id 420UL. As everywhere in this class, the method returns
	    // nothing, so a caller cannot tell whether the gate allowed the send.
	    if( LocalVariableCache.Instance.ShouldSend( 420UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 420UL, "premium_currency_iap", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // The cast to VariableValue happens per call. The stored evaluator value is built from
		    // the same int that was just sent, not read back from the backend.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_iap", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_iap variable.
	/// </summary>
	public static void SetPremium_currency_iapBecauseGameplay(int value)
	{
	    // SetPremium_currency_iapBecauseGameplay(0) still asks ShouldSend(420, 0); zero gets no
	    // special treatment in this class.
	    if( LocalVariableCache.Instance.ShouldSend( 420UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 420UL, "premium_currency_iap", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_iap", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_earned variable.
	/// </summary>
	public static void SetPremium_currency_earnedBecauseCloudDataReset(int value)
	{
	    // premium_currency_earned is id 421UL, the last of the premium group 417 to 421.
	    if( LocalVariableCache.Instance.ShouldSend( 421UL, value ) )
	    {	
		    // GetAnalytics() is fetched on every call rather than held in a field, so each send
		    // uses whatever analytics object that call returns at that moment.
		    Analytics.GetAnalytics().SetVariableI( 421UL, "premium_currency_earned", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_earned", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the premium_currency_earned variable.
	/// </summary>
	public static void SetPremium_currency_earnedBecauseGameplay(int value)
	{
	    // The gameplay variant for id 421UL differs from the cloud-reset one only in the reason
	    // argument below.
	    if( LocalVariableCache.Instance.ShouldSend( 421UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 421UL, "premium_currency_earned", value, (int)Players.Reason.GAMEPLAY); 
		    // Evaluator and backend use the same literal name, so renaming a variable requires
		    // editing both strings in both methods for that variable.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("premium_currency_earned", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_balance variable.
	/// </summary>
	public static void SetBasic_currency_balanceBecauseCloudDataReset(int value)
	{
	    // basic_currency_balance starts the basic currency block at 422UL. Each id maps to exactly
	    // one name in this class.
	    if( LocalVariableCache.Instance.ShouldSend( 422UL, value ) )
	    {	
		    // Example: SetBasic_currency_balanceBecauseCloudDataReset(250) sends 422,
		    // "basic_currency_balance", 250 and the CLOUD_DATA_RESET code once ShouldSend(422,
		    // 250) returns true.
		    Analytics.GetAnalytics().SetVariableI( 422UL, "basic_currency_balance", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_balance", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_balance variable.
	/// </summary>
	public static void SetBasic_currency_balanceBecauseGameplay(int value)
	{
	    // The same gate as the cloud-reset variant. Calling both methods in a row with the same
	    // value asks ShouldSend twice with identical arguments.
	    if( LocalVariableCache.Instance.ShouldSend( 422UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 422UL, "basic_currency_balance", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_balance", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_spent variable.
	/// </summary>
	public static void SetBasic_currency_spentBecauseCloudDataReset(int value)
	{
	    // basic_currency_spent uses id 423UL in both its methods.
	    if( LocalVariableCache.Instance.ShouldSend( 423UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 423UL, "basic_currency_spent", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // Skipped together with the analytics send when the gate refuses, so the evaluator and
		    // the backend stay in step for this variable.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_spent", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_spent variable.
	/// </summary>
	public static void SetBasic_currency_spentBecauseGameplay(int value)
	{
	    // SetBasic_currency_spentBecauseGameplay(15) asks ShouldSend(423, 15); on true the
	    // GAMEPLAY code is sent with 15.
	    if( LocalVariableCache.Instance.ShouldSend( 423UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 423UL, "basic_currency_spent", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_spent", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_iap variable.
	/// </summary>
	public static void SetBasic_currency_iapBecauseCloudDataReset(int value)
	{
	    // basic_currency_iap is keyed by 425UL. The basic block uses 422, 423, 425 and 426, so ids
	    // here are not strictly consecutive.
	    if( LocalVariableCache.Instance.ShouldSend( 425UL, value ) )
	    {	
		    // The id passed here must equal the one in the gate above; both are 425UL.
		    Analytics.GetAnalytics().SetVariableI( 425UL, "basic_currency_iap", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_iap", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_iap variable.
	/// </summary>
	public static void SetBasic_currency_iapBecauseGameplay(int value)
	{
	    // The gameplay twin for 425UL. Only the reason enum member differs from the method above.
	    if( LocalVariableCache.Instance.ShouldSend( 425UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 425UL, "basic_currency_iap", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_iap", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_earned variable.
	/// </summary>
	public static void SetBasic_currency_earnedBecauseCloudDataReset(int value)
	{
	    // basic_currency_earned uses id 426UL for the gate and the send.
	    if( LocalVariableCache.Instance.ShouldSend( 426UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 426UL, "basic_currency_earned", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // Stored under basic_currency_earned, the same key the backend receives, after the
		    // backend call returns.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_earned", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the basic_currency_earned variable.
	/// </summary>
	public static void SetBasic_currency_earnedBecauseGameplay(int value)
	{
	    // Example: SetBasic_currency_earnedBecauseGameplay(100) calls ShouldSend(426, 100), then
	    // reports 100 with the GAMEPLAY code.
	    if( LocalVariableCache.Instance.ShouldSend( 426UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 426UL, "basic_currency_earned", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("basic_currency_earned", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the time_skill_points variable.
	/// </summary>
	public static void SetTime_skill_pointsBecauseCloudDataReset(int value)
	{
	    // time_skill_points begins the skill point ids at 427UL, followed by 428 and 429 for
	    // stamina and score.
	    if( LocalVariableCache.Instance.ShouldSend( 427UL, value ) )
	    {	
		    // The int is sent through SetVariableI, the integer form of the variable setter used
		    // throughout this class.
		    Analytics.GetAnalytics().SetVariableI( 427UL, "time_skill_points", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("time_skill_points", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the time_skill_points variable.
	/// </summary>
	public static void SetTime_skill_pointsBecauseGameplay(int value)
	{
	    // The same 427UL gate as the cloud-reset version; the two methods differ only in the
	    // reason argument.
	    if( LocalVariableCache.Instance.ShouldSend( 427UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 427UL, "time_skill_points", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("time_skill_points", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stamina_skill_points variable.
	/// </summary>
	public static void SetStamina_skill_pointsBecauseCloudDataReset(int value)
	{
	    // stamina_skill_points uses 428UL. Since the gate sees no reason, a caller wanting
	    // separate handling per reason cannot get it from ShouldSend.
	    if( LocalVariableCache.Instance.ShouldSend( 428UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 428UL, "stamina_skill_points", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // The evaluator receives the value only on this approved path, after the analytics
		    // call.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stamina_skill_points", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stamina_skill_points variable.
	/// </summary>
	public static void SetStamina_skill_pointsBecauseGameplay(int value)
	{
	    // SetStamina_skill_pointsBecauseGameplay(2) asks ShouldSend(428, 2) and, on true, sends 2
	    // with the GAMEPLAY code.
	    if( LocalVariableCache.Instance.ShouldSend( 428UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 428UL, "stamina_skill_points", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stamina_skill_points", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the score_skill_points variable.
	/// </summary>
	public static void SetScore_skill_pointsBecauseCloudDataReset(int value)
	{
	    // score_skill_points uses id 429UL in both its methods.
	    if( LocalVariableCache.Instance.ShouldSend( 429UL, value ) )
	    {	
		    // The reason argument here is CLOUD_DATA_RESET; the rest of the argument list matches
		    // the gameplay twin.
		    Analytics.GetAnalytics().SetVariableI( 429UL, "score_skill_points", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("score_skill_points", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the score_skill_points variable.
	/// </summary>
	public static void SetScore_skill_pointsBecauseGameplay(int value)
	{
	    // The gameplay variant for 429UL. Both methods leave the variable untouched in both stores
	    // when the gate refuses.
	    if( LocalVariableCache.Instance.ShouldSend( 429UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 429UL, "score_skill_points", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("score_skill_points", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the mulligans_purchased variable.
	/// </summary>
	public static void SetMulligans_purchasedBecauseCloudDataReset(int value)
	{
	    // mulligans_purchased uses 430UL. This is the start of a run of consecutive ids up to 446
	    // in this class.
	    if( LocalVariableCache.Instance.ShouldSend( 430UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 430UL, "mulligans_purchased", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // Uses the same key string as the backend call, so the evaluator value and the
		    // reported value match after each approved call.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("mulligans_purchased", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the mulligans_purchased variable.
	/// </summary>
	public static void SetMulligans_purchasedBecauseGameplay(int value)
	{
	    // SetMulligans_purchasedBecauseGameplay(1) gives ShouldSend(430, 1), then
	    // SetVariableI(430, "mulligans_purchased", 1, (int)GAMEPLAY).
	    if( LocalVariableCache.Instance.ShouldSend( 430UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 430UL, "mulligans_purchased", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("mulligans_purchased", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the shots_taken variable.
	/// </summary>
	public static void SetShots_takenBecauseCloudDataReset(int value)
	{
	    // shots_taken uses id 431UL for the gate and the backend send.
	    if( LocalVariableCache.Instance.ShouldSend( 431UL, value ) )
	    {	
		    // The cloud-reset code goes out with the value. Nothing in this method reads or
		    // compares earlier values; any such comparison would happen inside ShouldSend.
		    Analytics.GetAnalytics().SetVariableI( 431UL, "shots_taken", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("shots_taken", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the shots_taken variable.
	/// </summary>
	public static void SetShots_takenBecauseGameplay(int value)
	{
	    // The gameplay twin of shots_taken shares the 431UL gate.
	    if( LocalVariableCache.Instance.ShouldSend( 431UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 431UL, "shots_taken", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("shots_taken", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the shots_made variable.
	/// </summary>
	public static void SetShots_madeBecauseCloudDataReset(int value)
	{
	    // shots_made is id 432UL. shots_taken and shots_made are sent independently; nothing here
	    // relates one value to the other.
	    if( LocalVariableCache.Instance.ShouldSend( 432UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 432UL, "shots_made", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // Stored after the backend call, so an exception from SetVariableI leaves this key
		    // unchanged.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("shots_made", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the shots_made variable.
	/// </summary>
	public static void SetShots_madeBecauseGameplay(int value)
	{
	    // SetShots_madeBecauseGameplay(7) asks ShouldSend(432, 7); on true both stores receive 7.
	    if( LocalVariableCache.Instance.ShouldSend( 432UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 432UL, "shots_made", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("shots_made", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the current_season_number variable.
	/// </summary>
	public static void SetCurrent_season_numberBecauseCloudDataReset(int value)
	{
	    // current_season_number uses 433UL. The value is passed as a plain int with no bounds
	    // applied here.
	    if( LocalVariableCache.Instance.ShouldSend( 433UL, value ) )
	    {	
		    // The id 433UL and the name current_season_number must match the gate and the
		    // evaluator key respectively.
		    Analytics.GetAnalytics().SetVariableI( 433UL, "current_season_number", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("current_season_number", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the current_season_number variable.
	/// </summary>
	public static void SetCurrent_season_numberBecauseGameplay(int value)
	{
	    // The gameplay variant uses the same 433UL check as the cloud-reset one.
	    if( LocalVariableCache.Instance.ShouldSend( 433UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 433UL, "current_season_number", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("current_season_number", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_game_win variable.
	/// </summary>
	public static void SetPlayoff_game_winBecauseCloudDataReset(int value)
	{
	    // playoff_game_win is id 434UL; ids 434 to 437 cover the playoff game and series win and
	    // loss values.
	    if( LocalVariableCache.Instance.ShouldSend( 434UL, value ) )
	    {	
		    // The reason code is converted to int inline in each call, with no shared helper
		    // between methods.
		    Analytics.GetAnalytics().SetVariableI( 434UL, "playoff_game_win", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_game_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_game_win variable.
	/// </summary>
	public static void SetPlayoff_game_winBecauseGameplay(int value)
	{
	    // SetPlayoff_game_winBecauseGameplay(4) checks ShouldSend(434, 4), then sends 4 with the
	    // GAMEPLAY code.
	    if( LocalVariableCache.Instance.ShouldSend( 434UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 434UL, "playoff_game_win", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_game_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_game_loss variable.
	/// </summary>
	public static void SetPlayoff_game_lossBecauseCloudDataReset(int value)
	{
	    // playoff_game_loss uses 435UL. Wins and losses have separate ids, so each is gated on its
	    // own.
	    if( LocalVariableCache.Instance.ShouldSend( 435UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 435UL, "playoff_game_loss", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // Only reached on the approved path; the evaluator key equals the backend name.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_game_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_game_loss variable.
	/// </summary>
	public static void SetPlayoff_game_lossBecauseGameplay(int value)
	{
	    // The gameplay twin for 435UL, identical apart from the reason.
	    if( LocalVariableCache.Instance.ShouldSend( 435UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 435UL, "playoff_game_loss", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_game_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_series_win variable.
	/// </summary>
	public static void SetPlayoff_series_winBecauseCloudDataReset(int value)
	{
	    // playoff_series_win is id 436UL in both methods for this variable.
	    if( LocalVariableCache.Instance.ShouldSend( 436UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 436UL, "playoff_series_win", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // The explicit VariableValue cast is the only conversion applied; the int itself is
		    // not altered.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_series_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_series_win variable.
	/// </summary>
	public static void SetPlayoff_series_winBecauseGameplay(int value)
	{
	    // SetPlayoff_series_winBecauseGameplay(1) asks ShouldSend(436, 1) before any send.
	    if( LocalVariableCache.Instance.ShouldSend( 436UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 436UL, "playoff_series_win", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_series_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_series_loss variable.
	/// </summary>
	public static void SetPlayoff_series_lossBecauseCloudDataReset(int value)
	{
	    // playoff_series_loss uses 437UL for the gate and the send.
	    if( LocalVariableCache.Instance.ShouldSend( 437UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 437UL, "playoff_series_loss", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_series_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the playoff_series_loss variable.
	/// </summary>
	public static void SetPlayoff_series_lossBecauseGameplay(int value)
	{
	    // The gameplay variant of 437UL; when ShouldSend is false the method returns without side
	    // effects from this class.
	    if( LocalVariableCache.Instance.ShouldSend( 437UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 437UL, "playoff_series_loss", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("playoff_series_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_game_win variable.
	/// </summary>
	public static void SetStanley_cup_game_winBecauseCloudDataReset(int value)
	{
	    // stanley_cup_game_win starts ids 438 to 441, which mirror the playoff win and loss
	    // layout.
	    if( LocalVariableCache.Instance.ShouldSend( 438UL, value ) )
	    {	
		    // The CLOUD_DATA_RESET code accompanies the value and id 438UL.
		    Analytics.GetAnalytics().SetVariableI( 438UL, "stanley_cup_game_win", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_game_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_game_win variable.
	/// </summary>
	public static void SetStanley_cup_game_winBecauseGameplay(int value)
	{
	    // Same 438UL gate as the cloud-reset twin; for equal values both methods make the same
	    // ShouldSend call.
	    if( LocalVariableCache.Instance.ShouldSend( 438UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 438UL, "stanley_cup_game_win", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_game_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_game_loss variable.
	/// </summary>
	public static void SetStanley_cup_game_lossBecauseCloudDataReset(int value)
	{
	    // stanley_cup_game_loss uses id 439UL.
	    if( LocalVariableCache.Instance.ShouldSend( 439UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 439UL, "stanley_cup_game_loss", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_game_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_game_loss variable.
	/// </summary>
	public static void SetStanley_cup_game_lossBecauseGameplay(int value)
	{
	    // SetStanley_cup_game_lossBecauseGameplay(2) gives ShouldSend(439, 2), then the GAMEPLAY
	    // send of 2.
	    if( LocalVariableCache.Instance.ShouldSend( 439UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 439UL, "stanley_cup_game_loss", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_game_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_series_win variable.
	/// </summary>
	public static void SetStanley_cup_series_winBecauseCloudDataReset(int value)
	{
	    // stanley_cup_series_win uses id 440UL in both methods.
	    if( LocalVariableCache.Instance.ShouldSend( 440UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 440UL, "stanley_cup_series_win", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    // Written to the evaluator only after the backend call for 440UL succeeds without
		    // throwing.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_series_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_series_win variable.
	/// </summary>
	public static void SetStanley_cup_series_winBecauseGameplay(int value)
	{
	    // The gameplay twin for 440UL.
	    if( LocalVariableCache.Instance.ShouldSend( 440UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 440UL, "stanley_cup_series_win", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_series_win", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_series_loss variable.
	/// </summary>
	public static void SetStanley_cup_series_lossBecauseCloudDataReset(int value)
	{
	    // stanley_cup_series_loss uses id 441UL, closing that group of four.
	    if( LocalVariableCache.Instance.ShouldSend( 441UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 441UL, "stanley_cup_series_loss", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_series_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the stanley_cup_series_loss variable.
	/// </summary>
	public static void SetStanley_cup_series_lossBecauseGameplay(int value)
	{
	    // Gameplay variant for 441UL; it differs from the method above only in its reason
	    // argument.
	    if( LocalVariableCache.Instance.ShouldSend( 441UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 441UL, "stanley_cup_series_loss", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("stanley_cup_series_loss", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the experience variable.
	/// </summary>
	public static void SetExperienceBecauseCloudDataReset(int value)
	{
	    // experience uses id 442UL. Values above what an int holds cannot reach this method, since
	    // the parameter is int.
	    if( LocalVariableCache.Instance.ShouldSend( 442UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 442UL, "experience", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("experience", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the experience variable.
	/// </summary>
	public static void SetExperienceBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 442UL, value ) )
	    {	
		    // Example: SetExperienceBecauseGameplay(1200) sends 442, "experience", 1200 with the
		    // GAMEPLAY code after ShouldSend(442, 1200) returns true.
		    Analytics.GetAnalytics().SetVariableI( 442UL, "experience", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("experience", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_shot_streak variable.
	/// </summary>
	public static void SetBest_shot_streakBecauseCloudDataReset(int value)
	{
	    // best_shot_streak uses id 443UL. Nothing here checks that a new best exceeds the old one;
	    // the value is passed as given.
	    if( LocalVariableCache.Instance.ShouldSend( 443UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 443UL, "best_shot_streak", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_shot_streak", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_shot_streak variable.
	/// </summary>
	public static void SetBest_shot_streakBecauseGameplay(int value)
	{
	    // The gameplay twin for 443UL.
	    if( LocalVariableCache.Instance.ShouldSend( 443UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 443UL, "best_shot_streak", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_shot_streak", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_shot_score variable.
	/// </summary>
	public static void SetBest_shot_scoreBecauseCloudDataReset(int value)
	{
	    // best_shot_score uses 444UL. The value is reported as given, with no comparison to
	    // earlier values in this class.
	    if( LocalVariableCache.Instance.ShouldSend( 444UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 444UL, "best_shot_score", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_shot_score", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_shot_score variable.
	/// </summary>
	public static void SetBest_shot_scoreBecauseGameplay(int value)
	{
	    // SetBest_shot_scoreBecauseGameplay(90) asks ShouldSend(444, 90) before any store is
	    // touched.
	    if( LocalVariableCache.Instance.ShouldSend( 444UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 444UL, "best_shot_score", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_shot_score", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_game_score variable.
	/// </summary>
	public static void SetBest_game_scoreBecauseCloudDataReset(int value)
	{
	    // best_game_score uses id 445UL for the gate and the send.
	    if( LocalVariableCache.Instance.ShouldSend( 445UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 445UL, "best_game_score", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_game_score", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_game_score variable.
	/// </summary>
	public static void SetBest_game_scoreBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 445UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 445UL, "best_game_score", value, (int)Players.Reason.GAMEPLAY); 
		    // The evaluator key best_game_score matches the backend name, so both stores hold the
		    // same number after an approved call.
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_game_score", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_target_streak variable.
	/// </summary>
	public static void SetBest_target_streakBecauseCloudDataReset(int value)
	{
	    // best_target_streak uses 446UL, the end of the consecutive run that began at 430.
	    if( LocalVariableCache.Instance.ShouldSend( 446UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 446UL, "best_target_streak", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_target_streak", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the best_target_streak variable.
	/// </summary>
	public static void SetBest_target_streakBecauseGameplay(int value)
	{
	    // The gameplay twin for 446UL.
	    if( LocalVariableCache.Instance.ShouldSend( 446UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 446UL, "best_target_streak", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("best_target_streak", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_campbell variable.
	/// </summary>
	public static void SetTrophy_campbellBecauseCloudDataReset(int value)
	{
	    // The trophy variables use ids 450 to 453, one per trophy; this one is 450UL.
	    if( LocalVariableCache.Instance.ShouldSend( 450UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 450UL, "trophy_campbell", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_campbell", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_campbell variable.
	/// </summary>
	public static void SetTrophy_campbellBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 450UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 450UL, "trophy_campbell", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_campbell", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_princeofwales variable.
	/// </summary>
	public static void SetTrophy_princeofwalesBecauseCloudDataReset(int value)
	{
	    // This trophy variable uses id 451UL for the gate and the send.
	    if( LocalVariableCache.Instance.ShouldSend( 451UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 451UL, "trophy_princeofwales", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_princeofwales", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_princeofwales variable.
	/// </summary>
	public static void SetTrophy_princeofwalesBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 451UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 451UL, "trophy_princeofwales", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_princeofwales", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_rocketrachard variable.
	/// </summary>
	public static void SetTrophy_rocketrachardBecauseCloudDataReset(int value)
	{
	    // This trophy variable uses id 452UL in both of its methods.
	    if( LocalVariableCache.Instance.ShouldSend( 452UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 452UL, "trophy_rocketrachard", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_rocketrachard", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_rocketrachard variable.
	/// </summary>
	public static void SetTrophy_rocketrachardBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 452UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 452UL, "trophy_rocketrachard", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_rocketrachard", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_stanleycup variable.
	/// </summary>
	public static void SetTrophy_stanleycupBecauseCloudDataReset(int value)
	{
	    // trophy_stanleycup uses 453UL, the last id of the trophy group.
	    if( LocalVariableCache.Instance.ShouldSend( 453UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 453UL, "trophy_stanleycup", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_stanleycup", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the trophy_stanleycup variable.
	/// </summary>
	public static void SetTrophy_stanleycupBecauseGameplay(int value)
	{
	    // The gameplay twin for 453UL; only the reason argument differs.
	    if( LocalVariableCache.Instance.ShouldSend( 453UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 453UL, "trophy_stanleycup", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("trophy_stanleycup", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the game_wins variable.
	/// </summary>
	public static void SetGame_winsBecauseCloudDataReset(int value)
	{
	    // game_wins uses id 519UL, separate from the playoff and cup win counts above.
	    if( LocalVariableCache.Instance.ShouldSend( 519UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 519UL, "game_wins", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("game_wins", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the game_wins variable.
	/// </summary>
	public static void SetGame_winsBecauseGameplay(int value)
	{
	    if( LocalVariableCache.Instance.ShouldSend( 519UL, value ) )
	    {	
		    // SetGame_winsBecauseGameplay(8) calls ShouldSend(519, 8), then sends 8 with the
		    // GAMEPLAY code and stores 8 for the evaluator.
		    Analytics.GetAnalytics().SetVariableI( 519UL, "game_wins", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("game_wins", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the game_time variable.
	/// </summary>
	public static void SetGame_timeBecauseCloudDataReset(int value)
	{
	    // game_time uses id 533UL. The value is an int, so any fractional time must be converted
	    // by the caller before this call.
	    if( LocalVariableCache.Instance.ShouldSend( 533UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 533UL, "game_time", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("game_time", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the game_time variable.
	/// </summary>
	public static void SetGame_timeBecauseGameplay(int value)
	{
	    // The gameplay twin of game_time shares the 533UL gate.
	    if( LocalVariableCache.Instance.ShouldSend( 533UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 533UL, "game_time", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("game_time", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the career_team variable.
	/// </summary>
	public static void SetCareer_teamBecauseCloudDataReset(int value)
	{
	    // career_team uses id 626UL, the highest id in this class, and is sent as a plain int like
	    // every other variable here.
	    if( LocalVariableCache.Instance.ShouldSend( 626UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 626UL, "career_team", value, (int)Players.Reason.CLOUD_DATA_RESET); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("career_team", (VariableValue)value );
	    }
	}

	/// <summary>
	/// Set the career_team variable.
	/// </summary>
	public static void SetCareer_teamBecauseGameplay(int value)
	{
	    // The gameplay variant for 626UL. Like every method in the class, it does nothing beyond
	    // the gate when ShouldSend returns false.
	    if( LocalVariableCache.Instance.ShouldSend( 626UL, value ) )
	    {	
		    Analytics.GetAnalytics().SetVariableI( 626UL, "career_team", value, (int)Players.Reason.GAMEPLAY); 
		    Rebar.Util.EvaluatorVariables.Instance.SetVariable("career_team", (VariableValue)value );
	    }
	}
}
