/*
 * Builds the sale screen on Awake from the "featuredItems" list in the Belvaren sale data. Each
 * entry is converted to an int store ID, looked up, and kept if it is not hidden at the current
 * BelvarenTime. The screen destroys itself when the list is missing or empty, when no item is
 * visible, or when none is unlocked. Otherwise it hands the items to the scroll view, with a
 * context whose view action closes the screen and forwards to the store controller.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using UnityEngine;

/// A controller for the sale screen
public class SaleController : MonoBehaviour {
    /// The store controller
    public StoreController StoreController;
    
    /// The scroll view of sale items
    public DynamicContentSaleScrollView ScrollView;

    private void Awake() {
        Belvaren belvaren = StoreController.Belvaren;
        Dictionary<string, object> sale = belvaren.Sale;
        List<object> items = null;
        if (sale != null) {
            items = sale.GetList<string>("featuredItems");
        }

        if (items == null || items.Count == 0) {
            CloseSaleScreen();
            return;
        }

        int numberOfUnlockedItems = 0;

        List<StoreItem> saleItems = new List<StoreItem>(items.Count);
        BelvarenTime time = new BelvarenTime(StoreController.SaveGame, 0);
        foreach (var id in items) {
            // An ID that fails conversion keeps -1 after the warning and is still looked up.
            int itemInt = -1;
            try {
                itemInt = Convert.ToInt32(id);
            } catch (Exception) {
                Debug.LogWarning("Invalid store item ID: \"" + id + "\"");
            }
            StoreItem item = belvaren.Store.Get(itemInt);
            if (item == null) {
                Debug.LogWarning("No store item id " + itemInt);
                continue;
            } else {
                if (!item.GetHidden(belvaren, time)) {
                    saleItems.Add(item);
                }
                // Unlocked items are counted whether or not they are hidden, so a hidden unlocked
                // item keeps the screen open as long as some other item is visible.
                if (item.GetUnlocked(belvaren, time)) {
                    numberOfUnlockedItems++;
                }
            }
        }
        
        if (saleItems.Count == 0 || numberOfUnlockedItems == 0) {
            CloseSaleScreen();
            return;
        }
        
        Action<StoreItemView> viewItemAction = ViewBundle;
        ScrollView.SaveGame = StoreController.SaveGame;
        ScrollView.Belvaren = StoreController.Belvaren;
        ScrollView.OtherContext = new Dictionary<string, object> {
            { "controller", StoreController },
            { "viewItemAction", viewItemAction }
        };
        ScrollView.SaleItems = saleItems.ToArray();
    }

    public void ViewBundle(StoreItemView item) {
        CloseSaleScreen();
        StoreController.ViewBundle(item);
    }

    public void CloseSaleScreen() {
        Destroy(gameObject);
    }
}
