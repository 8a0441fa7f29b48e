/*
 * Adapts Google Play billing callbacks to three static events whose handlers receive a null
 * sender. init subscribes the handlers once and starts billing; requestProductData then reports a
 * known billing error, queries the inventory at once, or parks the IDs until BillingSupported
 * runs. Purchases are recorded in UnconsumedPurchases unless their ID was bought as non-consumable
 * in this run, and ConsumeSucceeded removes them. UnconsumedPurchasesInitialized is raised at most
 * once, after the first inventory reply or a billing failure.
 */
using System;
using System.Collections.Generic;

namespace Rebar
{
	/// <summary>
	/// The app's in-app billing, over Google Play billing (Prime31 GoogleIAB). Results arrive as
	/// events. UnconsumedPurchases holds bought products that were not consumed yet, keyed by
	/// product ID; it is filled from the store's inventory at the first product request.
	/// </summary>
	public static class IAP
	{
		/// <summary>Google Play's response code for a purchase the user backed out of.</summary>
		private const int UserCanceledResponse = 1;

		public static event EventHandler<IAPProductListReceivedEventArgs> ProductListReceived;
		public static event EventHandler<IAPCompletionEventArgs> PurchaseCompleted;
		public static event EventHandler<EventArgs> UnconsumedPurchasesInitialized;

		public static Dictionary<string, IAPPurchase> UnconsumedPurchases { get; private set; }
		public static bool IsUnconsumedPurchasesInitialized { get; private set; }

		private static bool initialized;
		private static bool billingSupported;
		private static string billingError;
		private static string[] pendingProductIDs;
		/// <summary>
		/// IDs last bought through purchaseNonconsumableProduct; purchases of these IDs stay out of
		/// UnconsumedPurchases. The set lives only in memory for this run.
		/// </summary>
		private static readonly HashSet<string> nonconsumableProductIDs = new HashSet<string>();

		static IAP()
		{
			UnconsumedPurchases = new Dictionary<string, IAPPurchase>();
		}

		public static void init(string publicKey)
		{
			// A second call would subscribe every handler again, so each store event would be
			// handled twice.
			if (initialized)
				return;
			initialized = true;
			GoogleIABManager.billingSupportedEvent += BillingSupported;
			GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
			GoogleIABManager.queryInventorySucceededEvent += InventoryReceived;
			GoogleIABManager.queryInventoryFailedEvent += InventoryFailed;
			GoogleIABManager.purchaseSucceededEvent += PurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
			GoogleIABManager.consumePurchaseSucceededEvent += ConsumeSucceeded;
			GoogleIAB.init(publicKey);
		}

		/// <summary>
		/// Asks the store for the products (the Google SKUs on this platform), answered by
		/// ProductListReceived. Before billing is ready the request waits for it.
		/// </summary>
		public static void requestProductData(string[] iosProductIDs, string[] androidProductIDs)
		{
			// A known billing error wins over everything. Before billing answers, only the latest
			// list is kept: a second call replaces the first.
			if (billingError != null) {
				Raise(ProductListReceived, new IAPProductListReceivedEventArgs(billingError));
			} else if (billingSupported) {
				GoogleIAB.queryInventory(androidProductIDs);
			} else {
				pendingProductIDs = androidProductIDs;
			}
		}

		public static void purchaseConsumableProduct(string productID)
		{
			// Buying an ID as consumable after it was bought as non-consumable makes its purchases
			// tracked again.
			nonconsumableProductIDs.Remove(productID);
			Purchase(productID);
		}

		public static void purchaseNonconsumableProduct(string productID)
		{
			nonconsumableProductIDs.Add(productID);
			Purchase(productID);
		}

		/// <summary>Uses up a consumable purchase once its goods were granted; a null purchase is ignored.</summary>
		public static void consumePurchase(IAPPurchase purchase)
		{
			// When billing is not supported nothing happens, and the purchase stays in
			// UnconsumedPurchases.
			if (purchase != null && billingSupported)
				GoogleIAB.consumeProduct(purchase.ProductID);
		}

		private static void Purchase(string productID)
		{
			// Before billing is ready, the purchase fails at once with the billing error or a
			// not-ready message, and is never marked as canceled.
			if (billingSupported)
				GoogleIAB.purchaseProduct(productID, string.Empty);
			else
				Raise(PurchaseCompleted, new IAPCompletionEventArgs(false, billingError ?? "Billing is not available yet"));
		}

		private static void BillingSupported()
		{
			billingSupported = true;
			if (pendingProductIDs != null) {
				string[] productIDs = pendingProductIDs;
				// The field is cleared before querying so that a later BillingNotSupported does
				// not report this request a second time.
				pendingProductIDs = null;
				GoogleIAB.queryInventory(productIDs);
			}
		}

		private static void BillingNotSupported(string error)
		{
			billingError = "Billing is not supported: " + error;
			// Only a request that is waiting gets the error here; later requests get it from
			// billingError in requestProductData.
			if (pendingProductIDs != null) {
				pendingProductIDs = null;
				Raise(ProductListReceived, new IAPProductListReceivedEventArgs(billingError));
			}
			SetUnconsumedPurchasesInitialized();
		}

		private static void InventoryReceived(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			// If the inventory lists one product ID twice, the later entry overwrites the earlier
			// one.
			foreach (GooglePurchase purchase in purchases) {
				if (!nonconsumableProductIDs.Contains(purchase.productId))
					UnconsumedPurchases[purchase.productId] = new IAPPurchase(purchase);
			}
			// Raised before ProductListReceived, so listeners can read the restored purchases when
			// the product list arrives.
			SetUnconsumedPurchasesInitialized();

			var products = new List<IAPProduct>();
			foreach (GoogleSkuInfo sku in skus)
				products.Add(new IAPProduct(sku));
			Raise(ProductListReceived, new IAPProductListReceivedEventArgs(products));
		}

		private static void InventoryFailed(string error)
		{
			SetUnconsumedPurchasesInitialized();
			Raise(ProductListReceived, new IAPProductListReceivedEventArgs(error));
		}

		private static void PurchaseSucceeded(GooglePurchase nativePurchase)
		{
			var purchase = new IAPPurchase(nativePurchase);
			if (!nonconsumableProductIDs.Contains(purchase.ProductID))
				UnconsumedPurchases[purchase.ProductID] = purchase;
			Raise(PurchaseCompleted, new IAPCompletionEventArgs(purchase));
		}

		private static void PurchaseFailed(string error, int response)
		{
			// Response 1 sets the first argument to true, marking a user cancel; every other code
			// is passed as false.
			Raise(PurchaseCompleted, new IAPCompletionEventArgs(response == UserCanceledResponse, error));
		}

		private static void ConsumeSucceeded(GooglePurchase purchase)
		{
			UnconsumedPurchases.Remove(purchase.productId);
		}

		private static void SetUnconsumedPurchasesInitialized()
		{
			// Inventory replies after the first one would otherwise raise the event again.
			if (IsUnconsumedPurchasesInitialized)
				return;
			IsUnconsumedPurchasesInitialized = true;
			Raise(UnconsumedPurchasesInitialized, EventArgs.Empty);
		}

		private static void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
		{
			if (handler != null)
				handler(null, e);
		}
	}
}
