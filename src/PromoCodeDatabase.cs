/*
 * Holds the promo codes loaded through ItemDatabase and finds them by typed code. SetupSales
 * reapplies the sale of each consumed sale code whose window, consumption time plus duration in
 * seconds since 1970, is still open.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

public class PromoCodeDatabase : ItemDatabase<PromoCode>
{
    public PromoCodeDatabase(List<object> list, Evaluator expressionValidator, Belvaren belvaren) : base(list, expressionValidator, belvaren )
	{
	}

    public PromoCode GetWithCode( string code )
    {
        foreach ( PromoCode promoCode in this.items.Values )
        {
            // Only the stored code is normalized here, so the argument must already be in
            // ConvertToNonCaseSensitiveFormat form; the first match wins.
            if ( PromoCode.ConvertToNonCaseSensitiveFormat(promoCode.Code) == code )
                return promoCode;
        }
        return null;
    }

    public void SetupSales(SaveGame saveGame)
    {
        double nowTimestamp = TimeUtil.ToSecondsSince1970(TimeUtil.BestGuessCurrentDateTime);

        foreach (PromoCode promoCode in this.items.Values)
        {
            if (promoCode.Type == PromoCode.PromoType.Sale && saveGame.GameData.PromoCodeData.ContainsCode(promoCode.ID))
            {
                ConsumedPromoCode consumedPromoCode = saveGame.GameData.PromoCodeData.GetConsumedPromoCode(promoCode.ID);

                if (consumedPromoCode != null && consumedPromoCode.ConsumtionTimeStamp + promoCode.GetSaleDuration() > nowTimestamp)
                    promoCode.ApplySale(saveGame);
            }
        }
    }

    protected override PromoCode MakeItem(int index, string type, Dictionary<string, object> dict, Evaluator expressionValidator, Belvaren belvaren)
    {
        return new PromoCode( dict, index );
    }
}
