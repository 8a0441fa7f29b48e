/*
 * A promo code loaded from config, with a name, an active window and a "content" dictionary that
 * makes it an award or a sale. Award codes lazily build a PromoPrize from that content. Sale codes
 * record consumption in the save game, then put matching store items on sale for a duration
 * counted from that consumption time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

public class PromoCode : Item
{
    public readonly DateTime StartingDate;
    public readonly DateTime ExpirationDate;
    public readonly string Code;
	private Dictionary<string, object> ContentDict;
  
    public readonly PromoType Type;

    public enum PromoType
    {
        Award,
        Sale
    }

    public enum ConsumeResult
    {
        Success,
        Expired,
        NotStarted,
        Duplicate
    }

    private PromoPrize ConstructedAward;

	public PromoCode( Dictionary<string, object> dict, int sortOrder ) : base(dict, sortOrder)
	{
		// Kept for sale lookups; an award code drops it once Award has built its prize.
		this.ContentDict = dict.GetChildDictionary("content");

        string sale = this.ContentDict.Get<string>("sale", "no");
        // Any "sale" value other than "no" makes this a sale code.
        if (sale != "no")        
            this.Type = PromoType.Sale;        
        else        
            this.Type = PromoType.Award;

        //A default promo code name is set, since some code relies on one being present.
        this.Code		 = dict.Get<string>( "name",   "starter" );
        this.StartingDate = dict.Get<DateTime>("start", DateTime.MinValue);
        this.ExpirationDate = dict.Get<DateTime>("end", DateTime.MaxValue);
	}

    public bool Expired { get { return this.ExpirationDate < TimeUtil.BestGuessCurrentDateTime; } }
    /// <summary>
    /// Uses &gt;=, so the code is still inactive at the exact start instant, while Expired uses
    /// &lt; and still accepts the exact end instant.
    /// </summary>
    public bool NotYetStarted { get { return this.StartingDate >= TimeUtil.BestGuessCurrentDateTime; } }

    public PromoPrize Award
    {
        get
        {
            // The prize is built once and cached; sale codes always get null.
            if (this.ConstructedAward == null && this.Type == PromoType.Award)
            {
                this.ConstructedAward = new PromoPrize( ContentDict, Belvaren.Instance );
                this.ContentDict = null;
            }
            return this.ConstructedAward;
        }
    }

    public bool ApplySale(SaveGame saveGame)
    {
        if (this.Type == PromoType.Sale)
        {
            // Consume's result is ignored, so an already-consumed code still gets its sales set
            // up; PromoCodeDatabase.SetupSales reapplies active sales this way.
            Consume(saveGame);
            SetupSales(saveGame);
            return true;
        }
        return false;
    }

    private void SetupSales(SaveGame saveGame)
    {
        float newPriceModifier = GetSaleModifier();
		StoreItem[] storeItems = this.GetSaleStoreItems();
		foreach ( StoreItem storeItem in storeItems ) {
			SetSale ( saveGame, storeItem, newPriceModifier );
		}
    }

    private void SetSale(SaveGame saveGame, StoreItem saleItem, float saleModifier)
    {
        // Items already on sale are left alone, keeping the earlier sale's price and expiry.
        if ( saleItem != null && saleItem != null && !saleItem.OnSale )
        {
            int originalPrice = (int)saleItem.Price;
            string salePriceLabel;
            string originalPriceString = originalPrice.ToString();

            // E.g. price 200 with modifier 0.75 gives 150; the cast drops any fraction.
            originalPrice = (int)(originalPrice * saleModifier);
            salePriceLabel = originalPrice.ToString();

            double duration = GetSaleDuration();

            //The new timestap is equal to the timestamp of when the code was consumed, plus the duration.
            double expirationTimestamp = saveGame.GameData.PromoCodeData.GetConsumedPromoCode(ID).ConsumtionTimeStamp;
            expirationTimestamp += duration;

            saleItem.PutOnSale(originalPriceString,(SecureValue)originalPrice, expirationTimestamp, salePriceLabel);
        }
    }
	
	public StoreItem GetSaleStoreItem() {
		// Throws when no store item matches, since the array is then empty.
		return GetSaleStoreItems()[0];
	}
	
	private StoreItem[] GetSaleStoreItems() {
		// A non-empty "tag" takes precedence over the "items" list; non-numeric or unknown IDs in
		// the list are skipped.
		string tag = this.ContentDict.Get<string>("tag", string.Empty);
		if ( !string.IsNullOrEmpty(tag) ) {
			return Belvaren.Instance.Store.GetItems(tag);
		} else {
			List<object> itemKeys = ContentDict.GetList<string>("items", ',');
			
			List<StoreItem> storeItems = new List<StoreItem>();
			
			foreach ( object obj in itemKeys ) {
				string actualKey = obj.ToString();
				
				int itemId;
				if(int.TryParse(actualKey, out itemId))
				{
					StoreItem item = Belvaren.Instance.Store.Get(itemId);
					
					if ( item != null ) {
						storeItems.Add(item);
					}
				}
			}

			return storeItems.ToArray();
		}
	}

    public ConsumeResult Consume(SaveGame saveGame)
    {
        //If we've already added this code, don't consume it.
        if (saveGame.GameData.PromoCodeData.ContainsCode(this.ID))
            return ConsumeResult.Duplicate;

        if (this.Expired)
            return ConsumeResult.Expired;

        if (this.NotYetStarted)
            return ConsumeResult.NotStarted;

        saveGame.GameData.PromoCodeData.ConsumePromoCode(this);

        return ConsumeResult.Success;
    }

    public float GetSaleModifier()
    {
        // E.g. a discount of 25 gives a modifier of 0.75; the default of 100 gives 0.
        int discountPercent = this.ContentDict.Get<int>("discount", 100);
        float percentValue = discountPercent / 100f;
        return 1f - percentValue;
    }

    public double GetSaleDuration()
    {        
        //1 day in seconds.
        return this.ContentDict.Get<int>("durationInSeconds", CommonTimes.SecondsPerDay);
    }

    public static string ConvertToNonCaseSensitiveFormat(string input)
    {
        // Lowercases and maps digit 0 to letter o, so codes typed with 0, o or O all match.
        return input.ToLower().Replace( '0', 'o' );
    }
}
