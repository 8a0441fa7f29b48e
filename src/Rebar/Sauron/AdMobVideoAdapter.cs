/*
 * Drives Google's reward-based video singleton as an interstitial-style adapter, using the ad unit
 * from config key "keyAndroid". Every adapter instance subscribes to the same
 * RewardBasedVideoAd.Instance in its constructor, so each instance receives every event the
 * singleton raises. The field ad is non-null while a request is pending or loaded, which blocks
 * duplicate requests. A reward reported after the ad opens posts a notification and completes the
 * incentivized action.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class AdMobVideoAdapter : InterstitialAdAdapter
	{
		public AdMobVideoAdapter (Dictionary<string, object> config) : base (config)
		{
			ConfigureAdMobVideoAdapter (config);
		}

		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				return AnalyticsAdCategory.Interstitial;
			}
		}

		private string adUnitID;
		private bool showingAd;

		private void ConfigureAdMobVideoAdapter (Dictionary<string, object> config)
		{
			adUnitID = config.Get<string, string, object> ("keyAndroid", null);
			// These subscriptions are made on the shared singleton and are never removed here.
			RewardBasedVideoAd.Instance.OnAdRewarded += HandleAdRewarded;
			RewardBasedVideoAd.Instance.OnAdRewarded += HandleAdRewarded;
			RewardBasedVideoAd.Instance.OnAdLoaded += HandleAdLoaded;
			RewardBasedVideoAd.Instance.OnAdFailedToLoad += HandleAdFailedToLoad;
			RewardBasedVideoAd.Instance.OnAdOpening += HandleAdOpened;
			RewardBasedVideoAd.Instance.OnAdClosed += HandleAdClosed;
			RewardBasedVideoAd.Instance.OnAdLeavingApplication += HandleAdLeftApplication;
		}

		internal override void LoadAd ()
		{

			if (string.IsNullOrEmpty (adUnitID)) {
				FailedToLoadAd ("No Ad Unit ID provided", true, AdAnalytics.AdapterEventTypes.AdMiscFail);	
				return;
			}

			// While ad is set, LoadAd sends nothing, so a load already pending or finished is not
			// repeated.
			if (ad == null) {
				ad = RewardBasedVideoAd.Instance;
				AdRequest request = new AdRequest.Builder ().Build ();
				ad.LoadAd (request, adUnitID);
			}

		}

		public override string Type {
			get {
				return "AdMobVideo";
			}
		}

		private RewardBasedVideoAd ad;

		protected override void ShowInterstitial ()
		{
			WillShowModalView ();
			if (ad != null && ad.IsLoaded ()) {
				ad.Show ();
				// Clearing ad after Show lets the next LoadAd request again.
				ad = null;
			}
		}

		#region Delegate methods

		private void HandleAdLoaded (object sender, EventArgs e)
		{
			LoadedAd ();
		}

		void HandleAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
		{
			ad = null;   // the request is over: the next LoadAd sends another
			if (e.Message.ToLower ().IndexOf ("fill") > -1) {
				FailedToLoadAd (e.Message, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			} else {
				FailedToLoadAd (e.Message, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}

		private void HandleAdOpened (object sender, EventArgs e)
		{
			WillShowModalView ();
			DidShowModalView ();
			// showingAd allows at most one reward to count per opening.
			showingAd = true;
		}

		private void HandleAdClosing (object sender, EventArgs e)
		{
			WillHideModalView ();
		}

		private void HandleAdClosed (object sender, EventArgs e)
		{
			DidHideModalView ();
		}

		private void HandleAdLeftApplication (object sender, EventArgs e)
		{
			WillHideModalView ();
			DidHideModalView ();
		}

		private void HandleAdRewarded (object sender, EventArgs e)
		{
			// A reward is counted only after HandleAdOpened has run, and the flag is reset, so a
			// second reward event in the same viewing is dropped.
			if (showingAd) {
				showingAd = false;

				// The notification is posted first, and then the base adapter is told the action
				// completed.
				NotificationCenter.DefaultCenter.PostNotification (NonManagedIncentivizedActionCompleteNotification, this);
				IncentivizedActionCompleted ();
			}
		}
		#endregion
	}
}
