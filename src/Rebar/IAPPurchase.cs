/*
 * Holds a completed purchase, built either from raw strings or from a GooglePurchase. Only the
 * GooglePurchase constructor sets GoogleOriginalJSON and GoogleSignature, so the other path leaves
 * them null.
 */
namespace Rebar
{
	public class IAPPurchase
	{
		public IAPPurchase (string productID, string purchaseID, string receipt, string payload)
		{
			ProductID = productID;
			PurchaseID = purchaseID;
			Receipt = receipt;
			Payload = payload;
		}

		public IAPPurchase(GooglePurchase nativePurchase) {
			ProductID = nativePurchase.productId;
			// The Google order ID becomes PurchaseID, and the purchase token becomes Receipt.
			PurchaseID = nativePurchase.orderId;
			Receipt = nativePurchase.purchaseToken;
			Payload = nativePurchase.developerPayload;
			GoogleOriginalJSON = nativePurchase.originalJson;
			GoogleSignature = nativePurchase.signature;
		}

		public string ProductID {
			get;
			private set;
		}

		public string PurchaseID {
			get;
			private set;
		}

		public string Receipt {
			get;
			private set;
		}

		public string Payload {
			get;
			private set;
		}

		public string GoogleOriginalJSON {
			get;
			private set;
		}

		public string GoogleSignature {
			get;
			private set;
		}

		public override string ToString ()
		{
			// The Google JSON and signature are not included in this string.
			return string.Format ("[IAPPurchase: ProductID={0}, PurchaseID={1}, Receipt={2}, Payload={3}]", ProductID, PurchaseID, Receipt, Payload);
		}
	}
}
