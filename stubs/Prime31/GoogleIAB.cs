// Stand-in for Prime31's Google Play in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo). Answers through the plugin's own events: billing is supported, nothing is owned, the
// store returns no product details, and a purchase ends in purchaseFailedEvent (unpaid).
using System;
using System.Collections.Generic;

public class GooglePurchase
{
	public string productId { get; set; }
	public string orderId { get; set; }
	public string purchaseToken { get; set; }
	public string developerPayload { get; set; }
	public string originalJson { get; set; }
	public string signature { get; set; }
}

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string title { get; set; }
	public string price { get; set; }
	public string description { get; set; }
	public string priceCurrencyCode { get; set; }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

	internal static void BillingSupported() { var e = billingSupportedEvent; if (e != null) e(); }
	internal static void InventoryQueried(List<GooglePurchase> p, List<GoogleSkuInfo> s) { var e = queryInventorySucceededEvent; if (e != null) e(p, s); }
	internal static void PurchaseFailed(string error, int response) { var e = purchaseFailedEvent; if (e != null) e(error, response); }
}

public static class GoogleIAB
{
	/// <summary>Play Billing's response code for a purchase the user did not complete.</summary>
	private const int ResponseUserCanceled = 1;

	public static void init(string publicKey)
	{
		GoogleIABManager.BillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.InventoryQueried(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid", ResponseUserCanceled);
	}

	// Nothing is ever owned, so there is nothing to consume and consumePurchaseSucceededEvent never comes.
	public static void consumeProduct(string sku)
	{
	}
}
