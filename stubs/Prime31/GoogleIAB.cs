// Stand-in for Prime31's Google Play in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo). Answers through the plugin's own events: billing is supported, nothing is owned, the
// store returns no product details, and a purchase ends in purchaseFailedEvent (unpaid) unless a test
// has set a paid answer with GoogleIAB.TestSetPaidAnswer(true); a paid purchase is owned until consumed.
using System;
using System.Collections.Generic;
using System.Linq;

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
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { var e = billingSupportedEvent; if (e != null) e(); }
	internal static void InventoryQueried(List<GooglePurchase> p, List<GoogleSkuInfo> s) { var e = queryInventorySucceededEvent; if (e != null) e(p, s); }
	internal static void PurchaseSucceeded(GooglePurchase p) { var e = purchaseSucceededEvent; if (e != null) e(p); }
	internal static void PurchaseFailed(string error, int response) { var e = purchaseFailedEvent; if (e != null) e(error, response); }
	internal static void ConsumeSucceeded(GooglePurchase p) { var e = consumePurchaseSucceededEvent; if (e != null) e(p); }
	internal static void ConsumeFailed(string error) { var e = consumePurchaseFailedEvent; if (e != null) e(error); }
}

public static class GoogleIAB
{
	/// <summary>Play Billing's response code for a purchase the user did not complete.</summary>
	private const int ResponseUserCanceled = 1;

	private static bool paidAnswer;
	private static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

	/// <summary>Test hook: later purchases are paid (true) or end unpaid (false, the default).</summary>
	public static void TestSetPaidAnswer(bool paid)
	{
		paidAnswer = paid;
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.BillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.InventoryQueried(owned.Values.Where(p => skus.Contains(p.productId)).ToList(), new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		if (!paidAnswer)
		{
			GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid", ResponseUserCanceled);
			return;
		}
		var purchase = new GooglePurchase { productId = sku, orderId = "GPA." + Guid.NewGuid().ToString("N"), purchaseToken = Guid.NewGuid().ToString("N"), developerPayload = developerPayload, signature = string.Empty };
		purchase.originalJson = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { { "orderId", purchase.orderId }, { "productId", sku }, { "purchaseToken", purchase.purchaseToken }, { "developerPayload", developerPayload } });
		owned[sku] = purchase;
		GoogleIABManager.PurchaseSucceeded(purchase);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase;
		if (owned.TryGetValue(sku, out purchase))
		{
			owned.Remove(sku);
			GoogleIABManager.ConsumeSucceeded(purchase);
		}
		else
			GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
	}
}
