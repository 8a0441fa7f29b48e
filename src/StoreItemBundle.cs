/*
 * Turns a bundle's "contents" config into typed entries and awards them on purchase. Each entry is
 * an inventory item, a currency amount or a time-limited item. AwardGoods passes the purchased
 * quantity to every entry, and each entry multiplies it by its own Quantity. An entry adds to the
 * TransactionData when an in-app purchase supplied one; otherwise it grants in game. Time-limited
 * entries are only accepted through a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using Rebar.Analytics;
using UnityEngine;

public class StoreItemBundle : StoreItem
{
    public readonly BundleEntry[] Contents;
    public readonly string QuantityDescription; // Should be an array to support > 1 things
    public readonly string ProductID;

    /// <summary>
    /// Quantity is the amount per purchased bundle; AwardGood receives the number of bundles
    /// bought.
    /// </summary>
    public abstract class BundleEntry
    {
        public readonly SecureValue Quantity;
        public BundleEntry(int quantity) { Quantity = quantity; }

        public virtual string QuantityDisplay
        {
            get { return Quantity.ToString(); }
        }
        public abstract void AwardGood(SaveGame saveGame, int quantity, TransactionData transaction, int storeItemID);
    };
    public class BundleEntryInventory : BundleEntry
    {
        public readonly int InventoryItemID;
        public BundleEntryInventory(int id, int quantity) : base(quantity) { InventoryItemID = id; }

		public override void AwardGood(SaveGame saveGame, int quantity, TransactionData transaction, int storeItemID)
        {
            // For example buying 2 bundles of an entry with Quantity 5 grants 10.
            quantity *= Quantity;
            // A transaction means a real-money purchase: contents are recorded on it rather than
            // granted directly.
            if (transaction != null)
            {
                transaction.AddContents(InventoryItemID, quantity);
            }
            else
            {
                saveGame.Inventory.AwardInGame(InventoryItemID, quantity, storeItemID);
            }
        }
    };
    public class BundleEntryCurrency : BundleEntry
    {
        public readonly int InventoryItemID;
        public readonly CurrencyType CurrencyType;
        public BundleEntryCurrency(CurrencyType currency, int quantity) : base(quantity) { this.CurrencyType = currency; }

		public override void AwardGood(SaveGame saveGame, int quantity, TransactionData transaction, int storeItemID)
        {
            quantity *= Quantity;
            var currency = saveGame.Currency.GetCurrency(CurrencyType);
            if (transaction != null)
            {
                // Currency contents are recorded under the IDs returned below; IAPCompleted is
                // called on the currency in this path only.
                transaction.AddContents(GetInventoryItemIDForCurrencyType(CurrencyType), quantity);
                currency.IAPCompleted();
            } else {
                currency.AwardInGame(quantity);
            }
        }

        /// <summary>
        /// Only Basic and Premium map to an ID; any other currency type, such as Money, throws.
        /// </summary>
        private static int GetInventoryItemIDForCurrencyType(CurrencyType currency)
        {
            switch (currency)
            {
                case CurrencyType.Basic: return -2;
                case CurrencyType.Premium: return -1;
                default: throw new ArgumentException("Invalid currency type " + currency, "currency");
            }
        }
    };
    public class BundleEntryEphemeral : BundleEntry
    {
        public readonly int EphemeralItemID;
        public BundleEntryEphemeral(int id, int quantity) : base(quantity) { EphemeralItemID = id; }

		public override void AwardGood(SaveGame saveGame, int quantity, TransactionData transaction, int storeItemID)
        {
            if (transaction != null)
            {
                // Adds one expirable per unit, for example 2 bundles × Quantity 3 gives 6 entries.
                for (int i = 0; i < quantity * Quantity; ++i) {
                    transaction.AddExpirableItem(EphemeralItemID);
                }
                var item = Belvaren.Instance.EphemeralInventory.Get(EphemeralItemID);
                if (item != null) {
                    // The expiration update is deferred to a later run through ThreadingUtil
                    // rather than done inline.
                    ThreadingUtil.Instance.RunLater(() => item.UpdateExpirationDate(saveGame));
                }
                else
                {
                    Debug.LogWarning("Could not find ephemeral item to activate with ID " + EphemeralItemID);
                }
            } else {
                throw new Exception("Expirable items can currently only be purchased using an in-app purchase");
            }
        }

        /// <summary>
        /// Shows total duration, Quantity × item.Duration seconds: 45 gives "45 sec", 120 gives "2
        /// min", 150 gives "2:30", 5400 gives "1:30" and 7200 gives "2 hrs". It is empty when the
        /// item is unknown.
        /// </summary>
        public override string QuantityDisplay
        {
            get { 
                EphemeralInventoryItem item = Belvaren.Instance.EphemeralInventory.Get(EphemeralItemID);
                if (item != null)
                {
                    int totalDuration = Quantity * item.Duration;
                    if (totalDuration < 60)
                    {
                        return totalDuration + " sec";
                    } else {
                        int minutes = totalDuration / 60;
                        if (minutes < 60) {
                            if (totalDuration % 60 == 0) {
                                return minutes + " min";
                            } else {
                                return minutes + ":" + (totalDuration % 60);
                            }
                        } else {
                            int hours = minutes / 60;
                            if (minutes % 60 == 0) {
                                return hours + " hrs";
                            } else {
                                return hours + ":" + (minutes % 60);
                            }
                        }
                        
                    }
                }
                return string.Empty; 
            }
        }
    };

    public StoreItemBundle(Belvaren belvaren, Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator)
        : base(belvaren, dict, sortOrder, expressionValidator)
    {
        List<object> contents = dict.Get("contents", (List<object>)null);
        List<BundleEntry> newContents = new List<BundleEntry>();
        if (contents != null) {
            foreach (var o in contents) {
                Dictionary<string, object> entryDict = o as Dictionary<string, object>;

                // A missing quantity reads as 0 and is kept; only negative quantities are dropped.
                int quantity = entryDict.Get("quantity", 0);
                if (quantity < 0) {
                    Debug.Log("Bundle " + Name + " (" + ID + ") has an item with an invalid quantity");
                    continue;
                }

                // Check for it as an outright ID first, the others as legacy fallbacks
                int inventoryID = entryDict.Get("item", -1);
                int expirableItemID = entryDict.Get("expirable", -1);
                string currency = entryDict.Get("currency", string.Empty);

                // Precedence is item ID, then expirable ID, then currency name; an entry with both
                // an item and a currency becomes an inventory entry.
                if (inventoryID >= 0) {
                    newContents.Add(new BundleEntryInventory(inventoryID, quantity));
                } else if (expirableItemID >= 0) {
                    newContents.Add(new BundleEntryEphemeral(expirableItemID, quantity));
                } else if (currency.Equals("basic", StringComparison.OrdinalIgnoreCase)) {
                    newContents.Add(new BundleEntryCurrency(CurrencyType.Basic, quantity));
                } else if (currency.Equals("premium", StringComparison.OrdinalIgnoreCase)) {
                    newContents.Add(new BundleEntryCurrency(CurrencyType.Premium, quantity));
                } else {
                    Debug.Log("Bundle " + Name + " (" + ID + ") has an invalid item");
                }
            }
        }

        // An empty bundle is still built and only warned about; awarding it then grants nothing.
        if (newContents.Count == 0) {
            Debug.LogWarning(string.Format("No contents for store item {0} ({1})", Name, ID));
        }
        QuantityDescription = dict.Get("quantityDescription", string.Empty);
        
        Contents = newContents.ToArray();
    }
    
	protected override void AwardGoods(SaveGame game, int quantity, TransactionData transaction, int actionID) {
        foreach (var entry in Contents)
        {
            entry.AwardGood(game, quantity, transaction, ID);
        }
	}

    /// <summary>
    /// Only inventory entries are compared; currency and time-limited entries never match.
    /// </summary>
    public bool IncludesItem(InventoryItem inventoryItem) {
        int ID = inventoryItem.ID;
        foreach (BundleEntry entry in Contents) {
            if (entry is BundleEntryInventory &&
                ((BundleEntryInventory)entry).InventoryItemID == ID)
            {
                    return true;
            }
        }
        return false;
    }
	
	public override int PrimaryInventoryItem
	{
		// Returns 0 when the bundle is empty or its first entry is not an inventory item.
		get { return Contents.Length > 0 && Contents[0] is BundleEntryInventory ? ((BundleEntryInventory)Contents[0]).InventoryItemID : 0; }
	}
}
