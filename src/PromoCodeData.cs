/*
 * Records which promo codes have been used, storing each code's ID with the time it was used as
 * seconds since 1970. Lookups by ID scan the list in order, so the cost grows with the number of
 * used codes.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PromoCodeData {
    public List<ConsumedPromoCode> ConsumedCodes = new List<ConsumedPromoCode>();

    public PromoCodeData() { }

    public bool ContainsCode(int id) {
        foreach (ConsumedPromoCode pc in ConsumedCodes) {
            if (pc.PromoCodeID == id) return true;
        }
        return false;
    }

    public void ConsumePromoCode(PromoCode promoCode) {
        // A code that is already recorded is skipped, so the time stored is always the time of its
        // first use.
        if (!ContainsCode(promoCode.ID)) {
            ConsumedCodes.Add(new ConsumedPromoCode(promoCode.ID, Rebar.Util.TimeUtil.ToSecondsSince1970(Rebar.Util.TimeUtil.BestGuessCurrentDateTime)));
        }
    }

    public ConsumedPromoCode GetConsumedPromoCode(int id) {
        foreach (ConsumedPromoCode pc in ConsumedCodes) {
            if (pc.PromoCodeID == id) return pc;
        }
        return null;
    }

    public void ClearData() {
        // The field gets a new list rather than having the old one emptied, so any list reference
        // taken earlier keeps its old entries.
        ConsumedCodes = new List<ConsumedPromoCode>();
    }
}

[Serializable]
public class ConsumedPromoCode {
    public readonly int PromoCodeID;
    public readonly double ConsumtionTimeStamp;

    public ConsumedPromoCode(int id, double timeStamp) {
        PromoCodeID = id;
        ConsumtionTimeStamp = timeStamp;
    }
}
