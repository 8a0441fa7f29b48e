/*
 * Drives the store's buy-bundle tutorial step. Start shows the buy prompt, hides the exit prompt
 * and listens for a purchase from any sender. The first purchase marks both store tutorials as
 * seen, reports the step and the flow as completed, and swaps to the exit prompt.
 */
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class BundleTutorial : MonoBehaviour
{
    public GameObject BuyBundleTutorial;
    public GameObject ExitStoreTutorial;
    public StoreController Controller;

    private void Start()
    {
        this.BuyBundleTutorial.SetActive(true);
        this.ExitStoreTutorial.SetActive(false);
        NotificationCenter.DefaultCenter.AddObserver(this.ItemPurchased, "DynamicStoreItemBoughtItem", null);
    }

    private void ItemPurchased(Notification note)
    {
        // Unsubscribing first makes this run only once, even if more purchases follow.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        this.Controller.SaveGame.Prefs.SetHasSeenTutorial("BundleTutorialDialog", true);
        this.Controller.SaveGame.Prefs.SetHasSeenTutorial("ShopTutorialDialog", true);
        AnalyticsEvents.TelratraTutorialStepCompleted("ShopTutorialBuyBundle", 0);
        AnalyticsEvents.TelratraTutorialFlowCompleted();
        this.BuyBundleTutorial.SetActive(false);
        this.ExitStoreTutorial.SetActive(true);
    }
}
