/*
 * Builds the InAppPurchase items and connects them to the IAP plugin's events. Construction
 * indexes every item by product ID through MakeItem and subscribes to the product list, purchase
 * and resume events. It then requests product data, and repeats that request on each resume. A
 * product list attaches or clears each item's store product. Completions are sent to every item,
 * and each item filters them; completions marked NonFinal are held until the next product list
 * arrives.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Rebar;
using Rebar.Util;

public class InAppPurchaseDatabase : ItemDatabase<InAppPurchase> {
	
	private const string PublicKey = "YOUR_STORE_PUBLIC_KEY";
	
	static InAppPurchaseDatabase() {
		// Runs once, before the first database instance, so the plugin is initialized before any
		// request below.
		IAP.init(PublicKey);
	}
	
	Dictionary<string, InAppPurchase> itemMap = new Dictionary<string, InAppPurchase>();
	
	public InAppPurchaseDatabase(List<object> list, Evaluator expressionEvaluator, Belvaren belvaren) : base(list, expressionEvaluator, belvaren) {
		// The base constructor has already called MakeItem for every definition, so itemMap is
		// complete before these subscriptions and the first refresh.
		IAP.ProductListReceived += HandleProductListReceived;
		IAP.PurchaseCompleted += HandlePurchaseCompleted;
		
		Rebar.Util.Aragog.Instance.OnResume += RefreshProducts;
		RefreshProducts();
	}

	/// <summary>
	/// Detaches from the plugin and resume events, so that this database stops receiving them.
	/// </summary>
	public override void Unload() {
		IAP.ProductListReceived -= HandleProductListReceived;
		IAP.PurchaseCompleted -= HandlePurchaseCompleted;
		Rebar.Util.Aragog.Instance.OnResume -= RefreshProducts;
	}
	
	public void RefreshProducts() {
		var productIds = new List<string>();
		foreach(var iap in this) {
			productIds.Add(iap.ProductID);
		}
		var array = productIds.ToArray();
		// Requests data for every configured product ID, passing the same array for both
		// parameters.
		IAP.requestProductData(array, array);
	}
	
	private List<IAPCompletionEventArgs> CompletionsToSendAfterProductListRefreshed;

	void HandleProductListReceived (object sender, IAPProductListReceivedEventArgs e) {
		// Held completions are flushed first, even when the list request failed.
		if(CompletionsToSendAfterProductListRefreshed != null) {
			foreach(var completion in CompletionsToSendAfterProductListRefreshed) {
				HandlePurchaseCompletedInternal(completion);
			}
			CompletionsToSendAfterProductListRefreshed	= null;
		}
		
		if(!e.Success) {
			Debug.LogError("Unable to retrieve in-app-purchase product list. " + e.Error);
			return;
		}
		
		// Starts with every known ID; each one the store returns is removed. For example, with map
		// {a,b} and returned {a,c}, a is loaded, b is cleared, and c is ignored.
		var notMatchedIAP = new HashSet<string>(itemMap.Keys);
		foreach(var p in e.Products) {
			if(itemMap.ContainsKey(p.ProductId)) {
				notMatchedIAP.Remove(p.ProductId);
				itemMap[p.ProductId].LoadProduct(p);
			}
		}
		
		foreach(var id in notMatchedIAP) {
			// Products the store did not return lose any earlier product and become
			// NoProductLoaded.
			itemMap[id].LoadProduct(null);
		}
	}
	
	void HandlePurchaseCompleted (object sender, IAPCompletionEventArgs e) {
		// NonFinal completions are queued until HandleProductListReceived runs next.
		if(e.NonFinal) {
			if(CompletionsToSendAfterProductListRefreshed == null) CompletionsToSendAfterProductListRefreshed	= new List<IAPCompletionEventArgs>();
			CompletionsToSendAfterProductListRefreshed.Add(e);
		}
		else HandlePurchaseCompletedInternal(e);
	}
	
	void HandlePurchaseCompletedInternal(IAPCompletionEventArgs e) {
		foreach(var iap in this) {
			iap.ProductPurchaseComplete(e);
		}
	}
	
	protected override InAppPurchase MakeItem(int index, string type, Dictionary<string, object> dict, Evaluator expressionValidator, Belvaren belvaren) {
		if(itemMap == null) itemMap = new Dictionary<string, InAppPurchase>();
		var iap = new InAppPurchase(dict, index);
		if(itemMap.ContainsKey(iap.ProductID)) {
			Debug.LogError("Multiple in-app purchases have the same product ID " + iap.ProductID);
		}
		// A duplicate product ID is logged, and the later item replaces the earlier one in the
		// map.
		itemMap[iap.ProductID] = iap;
		return iap;
	}
}
