using Rebar;

public class DesignConsoleIAPScreen : DesignConsoleScreen
{
    public DesignConsoleIAPScreen()
    {
        foreach (var iap in Belvaren.Instance.InAppPurchases)
        {
            InAppPurchase toPurchase = iap; //fix for closure being evaluated only at invocation. Closure will now bind to the iap of this iteration, instead
            // Each button buys one product from Belvaren.Instance.InAppPurchases. The purchase
            // result is only written to the Unity log.
            this.AddButton("Purchase " + iap.ProductID, parms => 
            {
                toPurchase.Purchase(args => UnityEngine.Debug.Log(args));
            }, iap);
        }

    }
}
