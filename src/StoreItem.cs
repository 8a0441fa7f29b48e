/*
 * Defines the shared behaviour of purchasable store entries. The constructor reads price,
 * currency, tags, flag and an optional in-app purchase from a config dictionary. Purchase first
 * checks the item's Belvaren unlocked and hidden variables. It then takes one of two paths: a
 * deferred in-app purchase whose callback awards goods into a TransactionData, or an immediate
 * spend of basic or premium currency that awards goods in game. PutOnSale and RemoveSale
 * temporarily swap the price, display price and flag, and subclasses supply AwardGoods.
 */
using Rebar.Analytics;
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar;

public abstract class StoreItem : Item {
	private SecureValue price;
	private string displayPrice;
	
	public readonly CurrencyType Currency;
	
	private bool onSale;
	public SecureValue Price { 
		get { return price; }
	}

	public string DisplayPrice
	{
		// Items backed by an in-app purchase start with a null displayPrice, so they show the
		// store product's own price string until PutOnSale or RemoveSale sets one.
		get { return (displayPrice == null && Product != null) ? Product.Price : displayPrice; }
	}

	public bool OnSale { 
		get { return onSale; }
	}
	
	private string regularPrice;
	public string RegularPrice {
        get { return regularPrice; }
    }
	
	private double saleEnd;
	public double SaleEnd {
		get { return saleEnd; }
	}
	
	private StoreItemFlagInfo flag;
	public StoreItemFlagInfo Flag {
		get { return flag; }
	}
	
	public readonly InAppPurchase Product;

	public readonly EphemeralInventoryItem ExpiringItem;

	public readonly string[] Tags;

	/// <summary>
	/// Matching is exact and case-sensitive; Tags is never null after construction, so an item
	/// without tags simply returns false.
	/// </summary>
	public bool HasTag(string tag)
	{
		foreach (var t in Tags)
		{
			if (t == tag)
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Only the first tag decides the code: for example tags ["puck","bundle"] give 3, not 4; no
	/// tags or an unknown first tag give 0.
	/// </summary>
	public int AnalyticsItemType() 
	{
		if (Tags != null && Tags.Length > 0) {
			string tag = Tags[0];
			if (tag == "stamina") {
				return 1;
			} else if (tag == "stick") {
				return 2;
			} else if (tag == "puck") {
				return 3;
			} else if (tag == "bundle") {
				return 4;
			} else if (tag == "silverpucks") {
				return 5;
			} else if (tag == "goldshields") {
				return 6;
			}
		}

		return 0;
	}

    /// <summary>
    /// Returns a result object at once: Invalid when hidden or locked, a Deferred result for in-app
    /// products that finishes later from the store callback, a plain result after a successful
    /// currency spend, or an error carrying the shortfall.
    /// </summary>
    public virtual PurchaseResult Purchase(SaveGame game, string source, int quantity = 1) 
	{
        if(GetHidden(Belvaren.Instance, game) || !GetUnlocked(Belvaren.Instance, game))
        {
            return new PurchaseResultInvalid();
        }

		if (Product != null) {			
			PurchaseResultDeferred ret = new PurchaseResultDeferred();
			// Runs when the store reports back; only the Success branch awards goods, records
			// analytics and stats, and consumes the purchase.
			bool started = Product.Purchase(delegate(Rebar.IAPCompletionEventArgs result) {

				if (result.Success) {
                    // Record the transaction
                    TransactionData transaction = new TransactionData(result.Purchase.PurchaseID, Rebar.Util.TimeUtil.BestGuessCurrentDateTime);
                    // AwardGoods fills the transaction's contents, so it runs before the
                    // transaction is added to the save.
                    AwardGoods(game, quantity, transaction);
                    game.Transactions.AddTransaction(transaction);

					var seasonInfo = game.GameData.Season;
					var stats = game.Stats.Data;

                    // Analytics Event
                    AnalyticsEvents.TelratraInAppPurchaseCompletedUnity(Product.ID, source,
                                        Product.Product.Price,
                                        ExperienceManager.LevelForExperience((int)game.GameData.PlayerAttributes.Experience),
                                        seasonInfo.SeasonNumber, seasonInfo.SeriesNumber,
                                        game.Currency.Premium.Balance,
                                        game.Currency.Basic.Balance,
                                        game.Transactions.Count,
                                        stats.SessionCount,
                                        Product.Product.CurrencyCode);

					Analytics.GetAnalytics().LogTransactionI((Rebar.IAPPurchase)result.Purchase, Product.Product.Price, Product.Product.CurrencyCode);

					stats.InAppPurchaseMade(this.ID, (long)Rebar.Util.TimeUtil.ToSecondsSince1970(DateTime.Now));
					
					ret.Finish(PurchaseResultDeferredState.Success, null);

					// A purchase completing for a save that is no longer current is neither saved
					// nor consumed here.
					if (TelratraSaveManager.Instance.CurrentSaveGame == game)
					{
						TelratraSaveManager.Instance.SaveData(false);
						Product.ConsumePurchase();
					}
				}
				else if (result.Canceled) {
					ret.Finish(PurchaseResultDeferredState.Cancel, null);
				}
				else if (result.Error != null)
				{	
					ret.Finish(PurchaseResultDeferredState.Failure, result.Error);
				}
			});
			
			// If the store refuses to start the purchase, the deferred result is finished as a
			// cancel straight away.
			if (!started) {
				ret.Finish(PurchaseResultDeferredState.Cancel, null);
			}

			return ret;
		} else if(game.Currency.GetCurrency(this.Currency).Spend((int)Price * quantity, ID, quantity, game, source)) {
						
			//Analytics Event
			AnalyticsEvents.StoreItemPurchased(ID, AnalyticsItemType(),
				source, (int)Currency + 1, (int)Price, game.Stats.Data.PreviousInAppPurchase);

			AwardGoods(game, quantity, null);

			return new PurchaseResult();
		} else {
			// The amount is the shortfall; for example price 50, quantity 2 and a balance of 30
			// give 70.
			return new PurchaseResultError(Currency, (int)Price * quantity - game.Currency.GetCurrency(Currency).Balance, source);
		}
    }

    private string UnlockedVariable
    {
        // ID 12 gives "StoreItem.12.Unlocked", the Belvaren variable that gates Purchase.
        get { return string.Format("StoreItem.{0}.Unlocked", ID); }
    }

    private string HiddenVariable
    {
        get { return string.Format("StoreItem.{0}.Hidden", ID); }
    }

    public bool HasInvalidProduct()
    {
		return Product != null && Product.Validity != InAppPurchaseValidity.Valid;
    }

    public bool GetUnlocked(Belvaren belvaren, SaveGame game)
    {
        return belvaren.GetBoolValue(UnlockedVariable, new BelvarenTime(game));
    }

    public bool GetUnlocked(Belvaren belvaren, BelvarenTime time)
    {
        return belvaren.GetBoolValue(UnlockedVariable, time);
    }

    /// <summary>
    /// Walks forward through the change times of the unlocked variable, starting with the first
    /// change after the save's current time. It stops at the first time where the variable reads
    /// true, or returns DistantFuture when no later change unlocks it.
    /// </summary>
    public BelvarenTime GetNextUnlockedTime(Belvaren belvaren, SaveGame saveGame)
    {
        var belvarenFlag = UnlockedVariable;
        var time = new BelvarenTime(saveGame);
        bool value;
        bool isFinished;

        // If it's unlocked, return it or go on, if not, just go on
        do
        {
            time = belvaren.GetNextChangeTime(belvarenFlag, time);
            isFinished = time == BelvarenTime.DistantFuture;
            value = belvaren.GetBoolValue(UnlockedVariable, time);
        }
        while(!isFinished && !value);

        return isFinished ? BelvarenTime.DistantFuture : time;
    }

    public bool GetHidden(Belvaren belvaren, SaveGame game)
    {
        return belvaren.GetBoolValue(HiddenVariable, new BelvarenTime(game));
    }

    public bool GetHidden(Belvaren belvaren, BelvarenTime time)
    {
        return belvaren.GetBoolValue(HiddenVariable, time);
    }

	protected abstract void AwardGoods(SaveGame game, int quantity, TransactionData transaction, int actionID = 0);
	
	public virtual int PrimaryInventoryItem
	{
		get { return 0; }
	}
	
	/// <summary>
	/// Overwrites any configured flag with the "limitedTime" preset, which MakeFlag turns into a
	/// Timer-style flag.
	/// </summary>
	public void PutOnSale(string RegularPrice, SecureValue Price, double SaleEnd, string DisplayPrice)
	{
		price = Price;
		regularPrice = RegularPrice;
		saleEnd = SaleEnd;
		displayPrice = DisplayPrice;

		onSale = true;

		var dict = new Dictionary<string, object> { {"preset", "limitedTime"} };
		flag = StoreItemFlagInfo.MakeFlag(dict);
	}

	public void RemoveSale()
	{
		int originalPrice;
		// Restores the price only when RegularPrice parses as an integer; for example "500" sets
		// price 500 and display "500". Otherwise the sale state is left unchanged. The configured
		// flag is not restored; it is cleared.
		if (int.TryParse(regularPrice, out originalPrice))
		{
			price = originalPrice;
			displayPrice = regularPrice;
			regularPrice = string.Empty;
			flag = null;
			onSale = false;
		}
	}
	
	public StoreItem(Belvaren belvaren, Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator)
		: base(dict, sortOrder)
	{
		// A real-money item names its in-app purchase by ID ("iap") and is priced in Money;
		// others are priced in the "currency" named, basic unless it says premium.
		Product = belvaren.InAppPurchases.Get(dict.Get("iap", -1));
		Currency = Product != null ? CurrencyType.Money
			: dict.Get("currency", "basic").Equals("premium", StringComparison.OrdinalIgnoreCase) ? CurrencyType.Premium : CurrencyType.Basic;
		price = dict.Get("price", 0);
		// Non-IAP items default to their price as text, for example 250 becomes "250".
		displayPrice = dict.Get<string>("displayPrice", Product != null ? null : ((int)price).ToString());
		List<object> tags = dict.GetList("tags", ',');
		// A value such as "stick, bundle" becomes ["stick","bundle"] after splitting on commas and
		// trimming.
		Tags = tags == null ? new string[0] : tags.Select(t => t.ToString().Trim()).ToArray();
		flag = StoreItemFlagInfo.MakeFlag(dict.Get<Dictionary<string, object>>("flag", null));

		// The expiring item is the first expirable among the contents, as bundles list them.
		foreach (var entry in dict.GetList("contents") ?? new List<object>()) {
			var entryDict = entry as Dictionary<string, object>;
			// Entries without an "expirable" key read as -1 and are skipped.
			if (entryDict != null && entryDict.Get("expirable", -1) >= 0) {
				ExpiringItem = belvaren.EphemeralInventory.Get(entryDict.Get("expirable", -1));
				break;
			}
		}
	}
}
