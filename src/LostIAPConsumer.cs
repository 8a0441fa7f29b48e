using System.Collections.Generic;
using Rebar;
using UnityEngine;

public static class LostIAPConsumer {
    /// This helper method can be used on scenes that let users buy stuff, to issue a warning
    /// dialog if an open IAP exists that was never properly consumed.
    public static void CheckForUnconsumedInAppPurchases(SaveGame saveGame, Belvaren belvaren) {
        // Holds store items for unfinished purchases that match exactly one store item.
        List<StoreItem> unconsumedStoreItems = new List<StoreItem>();

        // Scan the list of unconsumed purchases to see if any are actually store items...
        foreach (IAPPurchase purchase in IAP.UnconsumedPurchases.Values) {
            StoreItem matchingStoreItem = null;
            foreach (StoreItem item in belvaren.Store) {
                // Store items with no product cannot match any purchase.
                if (item.Product != null && item.Product.ProductID.Equals(purchase.ProductID)) {
                    if (matchingStoreItem == null) {
                        matchingStoreItem = item;
                    } else {
                        // More than one match
                        matchingStoreItem = null;
                        // A product ID shared by several store items is ambiguous, so that
                        // purchase is skipped.
                        break;
                    }
                }
            }

            if (matchingStoreItem != null) {
                unconsumedStoreItems.Add(matchingStoreItem);
            }
        }

        // If we got at least one...
        if (unconsumedStoreItems.Count > 0) {
            // Put some wording together
            string message;
            if (unconsumedStoreItems.Count == 1) {
                message = "There is a pending purchase. Would you like to apply it to your account now?";
            } else {
                message = "There are " + unconsumedStoreItems.Count + " pending purchases. Would"
                        + " you like to apply them to your account now?";
            }
            
            MessageQueue.GameMessages.QueueMessage(
                        new DialogMessage(message, "Alert", "Yes", "No"), delegate (MessageQueue.MessageResult result) {
                if (result.Result == Dialog.Result.Yes) {
                    foreach (StoreItem storeItem in unconsumedStoreItems) {
                        // Each pending purchase is applied by running the normal purchase flow
                        // again, with a quantity of one.
                        storeItem.Purchase(saveGame, "PreviousUnconsumedPurchase", 1)
                                .HandlePurchaseResult(saveGame, null, null, null);
                    }
                }
            });
        }
    }
}
