/*
 * Parses a prize from config and later grants it to a save game. The constructor settles PrizeType
 * in this order: the experience flag, then the currency "premium" or "basic", then a nonzero
 * inventory "item", and otherwise a "storeItem" bundle. A missing item or bundle falls back to a
 * single energy drink. Award dispatches on PrizeType, and subclasses supply the AwardSource passed
 * to inventory awards.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Rebar.Util;

public abstract class Prize
{
	public enum Type
	{
		Experience,
		CurrencyBasic,
		CurrencyPremium,
		Puck,
		Stick,
		EnergyDrink,
		Bundle,
		None,
		CoinPack
	}

	public readonly Type PrizeType;
	public readonly int ItemID;
	public readonly SecureValue Quantity;
	
	protected abstract int AwardSource { get; }
	
	public Prize( Dictionary<string, object> config, Belvaren belvaren )
	{
		// Quantity defaults to 1; both fallbacks below reset it to 1.
		this.Quantity = (SecureValue)config.Get<int>("quantity", 1);
		if ( config.Get<bool>("experience", false) ) {
			this.PrizeType = Type.Experience;
		} else {
			string currencyStr = config.Get<string>("currency", string.Empty);
			if ( currencyStr == "premium" ) {
				this.PrizeType = Type.CurrencyPremium;
			} else if ( currencyStr == "basic" ) {
				this.PrizeType = Type.CurrencyBasic;
			} else {
				// An item of 0 means no inventory item, which sends parsing on to the storeItem
				// branch.
				this.ItemID = config.Get<int>("item", 0);
				if ( this.ItemID != 0 ) {
					InventoryItem item = belvaren.Inventory.Get(this.ItemID);
					if ( item == null ) {
						Debug.LogWarning("Unable to find inventory item with ID: " + this.ItemID);
						this.ItemID = StaminaItem.EnergyDrinkID;
						item = StaminaItem.EnergyDrink;
						this.Quantity = (SecureValue)1;
					}
					
					if ( item is Stick ) {
						this.PrizeType = Type.Stick;
					} else if ( item is StaminaItem ) {
						this.PrizeType = Type.EnergyDrink;
					} else {
						// Any other kind of inventory item is treated as a puck.
						this.PrizeType = Type.Puck;
					}
				} else {
					this.ItemID = config.Get<int>("storeItem", 0);
					StoreItemBundle bundle = belvaren.Store.Get<StoreItemBundle>(this.ItemID);
					if ( bundle == null ) {
						Debug.LogWarning("Unable to find bundle store item with ID: " + this.ItemID);
						// With PrizeType EnergyDrink, Award treats this ID as an inventory item;
						// both StaminaItem constants are 1, so the energy drink item is granted.
						this.ItemID = StaminaItem.SixPackStoreItemID;
						this.PrizeType = Type.EnergyDrink;
						this.Quantity = (SecureValue)1;
					} else {
						this.PrizeType = Type.Bundle;
					}
				}
			}
		}
	}
	
	public void Award( SaveGame saveGame )
	{
		switch ( this.PrizeType ) {
			case Type.Experience: {
				PlayerAttributeData attribs = saveGame.GameData.PlayerAttributes;
				attribs.Experience = (SecureValue)((int)attribs.Experience + (int)this.Quantity);
				break;
			}
			case Type.CurrencyPremium: {
				saveGame.Currency.Premium.AwardInGame((int)this.Quantity);
				break;
			}
			case Type.CurrencyBasic: {
				saveGame.Currency.Basic.AwardInGame((int)this.Quantity);
				break;
			}
			case Type.Puck:
			case Type.Stick:
			case Type.EnergyDrink: {
				saveGame.Inventory.AwardInGame(this.ItemID, (int)this.Quantity, 0, this.AwardSource);
				break;
			}
			case Type.Bundle: {
				// The bundle is looked up again from the global store at award time rather than
				// kept from construction.
				StoreItemBundle bundle = Belvaren.Instance.Store.Get<StoreItemBundle>(this.ItemID);
				foreach ( StoreItemBundle.BundleEntry entry in bundle.Contents ) {
					if ( entry is StoreItemBundle.BundleEntryInventory ) {
						// Special handling for inventory items, since they need to go into the
						// inventory db
						StoreItemBundle.BundleEntryInventory invEntry = (StoreItemBundle.BundleEntryInventory)entry;
						// Entry quantity times prize quantity; e.g. an entry of 3 with a prize
						// quantity of 2 grants 6.
						saveGame.Inventory.AwardInGame(
							invEntry.InventoryItemID,
							(int)invEntry.Quantity * (int)this.Quantity,
							0,
							this.AwardSource
						);
					} else {
						// Other types are covered by the generic goods award method
						entry.AwardGood(saveGame, (int)this.Quantity, null, 0);
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// For experience and currency prizes ItemID stays 0, so this is the result of looking up 0.
	/// </summary>
	public Item Item { get { return (this.PrizeType == Type.Bundle) ? null : Belvaren.Instance.Inventory.Get(this.ItemID); } }
	public StoreItemBundle BundleItem { get { return (this.PrizeType != Type.Bundle) ? null : Belvaren.Instance.Store.Get<StoreItemBundle>(this.ItemID); } }
}
