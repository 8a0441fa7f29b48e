/*
 * Wraps one configured in-app purchase. Its store product is attached later through LoadProduct,
 * and the item is Valid only while a product is attached. Purchase keeps one pending callback, so
 * at most one purchase per item is in progress. Completion events pass through
 * ProductPurchaseComplete, which moves them to the Unity main thread. OnPurchaseComplete then runs
 * the callback and clears it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar;
using Rebar.Util;

public class InAppPurchase : Item {
	public const string ProductLoadedNotification = "InAppPurchaseProductLoaded";

	private string belvarenPrice = null;
	
	public InAppPurchase(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
		ProductID = dict.Get<string>("ProductID", null);
		// A definition may give only the Android product ID; the constructor throws if neither ID
		// is present.
		if(string.IsNullOrEmpty(ProductID)) ProductID = dict.Get<string>("ProductID-Android", null);
		belvarenPrice = dict.Get<string>("Price", null);
		if(string.IsNullOrEmpty(ProductID)) throw new ArgumentException("IAP Product has no generic or platform Product ID");;
		Consumable = dict.Get<bool>("consumable", true);
	}

	public string Price { get {
		// A configured price takes precedence over the store's formatted price; the result is null
		// when neither exists.
		return belvarenPrice ?? (Product != null ? Product.FormattedPrice : null);
	}}
	
	public string ProductID { get; private set; }
	
	public bool Consumable { get; private set; }
	
	public InAppPurchaseValidity Validity { get { return Product == null ? InAppPurchaseValidity.NoProductLoaded : InAppPurchaseValidity.Valid; } }
	
	public IAPProduct Product { get; private set; }

	public IAPPurchase UnconsumedPurchase { get {
		// An unconsumed purchase is looked up only after the store product has loaded.
		if(Validity == InAppPurchaseValidity.Valid) return IAP.UnconsumedPurchases.Get(ProductID, null);
		return null;
	}}

	public void LoadProduct(IAPProduct p) {
		Product = p;
		if(p != null) {
			NotificationCenter.DefaultCenter.PostNotification(InAppPurchase.ProductLoadedNotification, this);
			// A loaded product replaces the configured name and description with the store's title
			// and description.
			Name = p.Title;
			Description = p.Description;
		}
	}

	private Action<IAPCompletionEventArgs> PurchasedCallback = null;

	public bool Purchase(Action<IAPCompletionEventArgs> onComplete) {
		// A non-null callback means a purchase is in progress, so later calls return false until
		// completion clears it.
		if(PurchasedCallback == null) {
			PurchasedCallback = onComplete;
			if (Consumable) {
				var existingPurchase = UnconsumedPurchase;
				if(existingPurchase != null) {
					// A consumable that was bought but not yet consumed is not bought again; its
					// existing purchase is replayed as a completion after 0.1 seconds.
					ThreadingUtil.Instance.RunLater(() => ProductPurchaseComplete(new IAPCompletionEventArgs(existingPurchase.ProductID, existingPurchase.PurchaseID, existingPurchase.Receipt, existingPurchase.Payload)), 0.1f);
				}
				else {
					IAP.purchaseConsumableProduct(ProductID);
				}
			} else {
				IAP.purchaseNonconsumableProduct(ProductID);
			}
			return true;
		}
		return false;
	}

	public void ProductPurchaseComplete(IAPCompletionEventArgs e) {
		// Completions can arrive off the main thread; OnPurchaseComplete always runs on the Unity
		// main thread.
		if(ThreadingUtil.Instance.IsMainThread) OnPurchaseComplete(e);
		else ThreadingUtil.Instance.RunOnUnityMainThread(() => OnPurchaseComplete(e));
	}
	
	public void ConsumePurchase() {
		IAP.consumePurchase(UnconsumedPurchase);
	}

	private void OnPurchaseComplete(IAPCompletionEventArgs e) {
		if(PurchasedCallback != null) {
			// Failures reach the pending callback without a product ID check. Successes reach it
			// only when the product is loaded and the IDs match.
			if(!e.Success) {
				// failure/user cancel
				PurchasedCallback(e);
			}
			else if(Validity == InAppPurchaseValidity.Valid && ProductID.Equals(e.Purchase.ProductID)) {
				// success
				try {
					PurchasedCallback(e);
				}
				catch(System.Exception error) {
					// Callback exceptions are logged, so the callback is still cleared below.
					Debug.LogError("Error completing purchase of " + Name+ ". " + error);
				}
			}
			// Cleared after any handled completion, which lets Purchase start again.
			PurchasedCallback = null;
		}
	}
}
