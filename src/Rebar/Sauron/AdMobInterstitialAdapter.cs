/*
 * Loads and shows Google Mobile Ads interstitials for the ad unit ID taken from config key "key",
 * and maps the SDK's events onto the base adapter's load and modal-view callbacks. One
 * InterstitialAd is kept for loading. Showing moves it to displayingAd, so the next LoadAd builds
 * a fresh one, and closing destroys the shown one. Purchases that the SDK hands to this adapter
 * are passed on as a NotificationCenter notification.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	public class AdMobInterstitialAdapter : InterstitialAdAdapter, ICustomInAppPurchaseProcessor
	{
		public const string ProcessInAppPurchaseNotification = "AdMobProcessInAppPurchase";
		public const string InAppPurchaseKey = "AdMoBInAppPurchase";

		public AdMobInterstitialAdapter (Dictionary<string, object> config) : base (config)
		{
			ConfigureAdMobInterstitialAdapter (config);
		}

		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				return AnalyticsAdCategory.Interstitial;
			}
		}

		/// <summary>
		/// Static and shared by all instances, and read only when a new InterstitialAd is created.
		/// </summary>
		public static ICustomInAppPurchaseProcessor InAppPurchaseProcessor {
			get;
			set;
		}

		private string adUnitID;

		private void ConfigureAdMobInterstitialAdapter (Dictionary<string, object> config)
		{
			adUnitID = config.Get<string, string, object> ("key", null);
		}

		private InterstitialAd ad;
		private InterstitialAd displayingAd;

		internal override void LoadAd ()
		{

			if (string.IsNullOrEmpty (adUnitID)) {
				FailedToLoadAd ("No Ad Unit ID provided", true, AdAnalytics.AdapterEventTypes.AdMiscFail);	
				return;
			}
            
			// An existing ad is reused for repeated loads, so its handlers are bound only once.
			if (ad == null) {
				ad = new InterstitialAd (adUnitID);
				ad.OnAdLoaded += HandleAdLoaded;
				ad.OnAdFailedToLoad += HandleAdFailedToLoad;
				ad.OnAdOpening += HandleAdOpened;
				ad.OnAdClosed += HandleAdClosed;
				ad.OnAdLeavingApplication += HandleAdLeftApplication;
				// The processor is captured at creation, so changing the static property later
				// does not affect an ad that already exists.
				ad.SetInAppPurchaseProcessor (InAppPurchaseProcessor ?? this);
			}
            
			AdRequest request = new AdRequest.Builder ().AddTestDevice ("TEST_DEVICE_ID").Build ();
            
			ad.LoadAd (request);
		}
		
		public override string Type {
			get {
				return "AdMobInterstitial";
			}
		}
		
		/// <summary>
		/// WillShowModalView is reported before the loaded check, so it also runs when nothing is
		/// shown.
		/// </summary>
		protected override void ShowInterstitial ()
		{
			WillShowModalView ();
			if (ad != null && ad.IsLoaded ()) {
				displayingAd = ad;
				// Clearing ad here makes the next LoadAd create a new InterstitialAd.
				ad = null;
				displayingAd.Show ();
			}
		}
		
		#region Delegate methods
		
		private void HandleAdLoaded (object sender, EventArgs e)
		{
			LoadedAd ();
		}

		void HandleAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
		{
			// Any message that contains "fill" in any letter case counts as AdNotFilled, and every
			// other message counts as AdMiscFail.
			if (e.Message.ToLower ().IndexOf ("fill") > -1) {
				FailedToLoadAd (e.Message, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			} else {
				FailedToLoadAd (e.Message, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}
		
		private void HandleAdOpened (object sender, EventArgs e)
		{
			DidShowModalView ();
		}
		
		private void HandleAdClosed (object sender, EventArgs e)
		{
			WillHideModalView ();
			// Only the ad moved aside by ShowInterstitial is destroyed. A pending ad in the field
			// ad is left alone.
			if (displayingAd != null) {
				displayingAd.Destroy ();
				displayingAd = null;
			}
			DidHideModalView ();
		}
		
		private void HandleAdLeftApplication (object sender, EventArgs e)
		{
			WillHideModalView ();
			DidHideModalView ();
		}
		
		#endregion

		public void ProcessInAppPurchase (ICustomInAppPurchase purchase)
		{
			// Listeners get the purchase in the userInfo dictionary under InAppPurchaseKey, with
			// this adapter as the sender.
			NotificationCenter.DefaultCenter.PostNotification (new Notification (ProcessInAppPurchaseNotification, this, new Dictionary<string, object> () { { InAppPurchaseKey, purchase } }));
		}
	}
}
