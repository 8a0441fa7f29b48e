/*
 * Timed item that multiplies stamina recharge while active. Each expiration update removes its
 * multiplier once it has expired, and otherwise re-registers it with the expiry from the
 * transactions, before the base class runs.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class StaminaEphemeralItem : EphemeralInventoryItem
{
    private float RechargeRateMultiplier;

    public StaminaEphemeralItem( Dictionary<string, object> dict, int sortOrder ) : base(dict, sortOrder)
    {
        // Read as an int, so fractional multipliers cannot be set; zero or negative values become
        // 1.
        this.RechargeRateMultiplier = dict.Get<int>("rechargeRateMultiplier", 2);
        if ( this.RechargeRateMultiplier <= 0 ) {
            Debug.LogWarning("Stamina recharge multiplier item " + dict.Get<string>("name", "<no name>") + " has bad multiplier (" + this.RechargeRateMultiplier + ")");
            this.RechargeRateMultiplier = 1;
        }
    }

	public override void UpdateExpirationDate( SaveGame saveGame )
    {
		if ( IsExpired(saveGame) ) {
	        saveGame.GameData.Stamina.RemoveStaminaRechargeMultiplier(ID);
	    } else {
	        System.DateTime expTime = saveGame.Transactions.GetExpirationTime(ID, Duration);
	        saveGame.GameData.Stamina.AddStaminaRechargeMultiplier(this.RechargeRateMultiplier, expTime, ID);
	    }
		
		base.UpdateExpirationDate(saveGame);
	}
}
