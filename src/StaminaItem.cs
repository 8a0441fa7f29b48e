/*
 * Stamina item, with lookups of the energy drink and six-pack by fixed IDs. Consume spends one
 * drink for one stamina point and increments a quest event, only when a drink is owned and stamina
 * is below maximum.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class StaminaItem : InventoryItem
{
	public const int EnergyDrinkID = 1;
	public const int SixPackStoreItemID = 1;
	
	public StaminaItem( Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator ) : base(dict, sortOrder)
	{
	}
	
	public override int AnalyticsItemType { get { return 1; } }
	
	public static StaminaItem EnergyDrink {
		get {
			return Belvaren.Instance.Inventory.Get<StaminaItem>(EnergyDrinkID);
		}
	}
	
	public static StoreItem SixPackStoreItem {
		get {
			return Belvaren.Instance.Store.Get(SixPackStoreItemID);
		} 
	}
	
	// This method defined here so that media reward prizes don't have to know about stamina item/analytics.
	public bool Consume( SaveGame saveGame ) {
        // Both checks run before spending, so a full stamina bar never uses up a drink.
        if ( saveGame.Inventory[this.ID] > 0 && saveGame.GameData.Stamina.Stamina < saveGame.GameData.Stamina.MaxStamina) {
            saveGame.Inventory.Spend(this.ID, 1);
            saveGame.GameData.Stamina.Stamina++;
			saveGame.Quests.IncrementEvent("YOUR_PLAY_GAMES_EVENT_ID", 1);
			return true;
        }
		return false;
	}
}
