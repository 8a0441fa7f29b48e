/*
 * Reaches an Amazon ad manager type by reflection to set it up, load interstitials and show them.
 * If the type resolves, the constructor calls Init with the configured appID and registers this
 * adapter through AddListeners. The public Interstitial* methods then report load, failure, click
 * and dismissal to the base adapter.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Implements the Init, Fetch, and Show functionality, primarily through reflection to the native Amazon code.
	/// </summary>
	public class AmazonInterstitialAdapter : InterstitialAdAdapter
	{
		private Type amazonManagerClassReference;
		private Type amazonAdsClassReference;

		public AmazonInterstitialAdapter (Dictionary<string, object> config) : base (config)
		{
			try {
				// Type.GetType returns null for a type that is not found. The catch also keeps
				// other load errors from stopping construction.
				amazonManagerClassReference = System.Type.GetType ("AmazonAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {

			}

			if (amazonManagerClassReference != null) {
				ConfigureAmazonInterstitialAdapter (config);
			}
		}
		
		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				return AnalyticsAdCategory.Interstitial;
			}
		}

		public override string Type {
			get {
				return "Amazon";
			}
		}

		private void ConfigureAmazonInterstitialAdapter (Dictionary<string, object> config)
		{
			String appID = config.Get<string, string, object> ("appID", null);
			// Init is called even when appID is missing, in which case it receives null.
			amazonManagerClassReference.GetMethod ("Init").Invoke (null, new string[] { appID });
			amazonManagerClassReference.GetMethod ("AddListeners").Invoke (null, new object[] { this });
		}

		internal override void LoadAd ()
		{
			if (amazonManagerClassReference == null) {
				// The adapter reports the failure at once, because no native load can run without
				// the type.
				FailedToLoadAd ("Amazon Ads not included", true, AdAnalytics.AdapterEventTypes.AdMiscFail);
			} else {
				amazonManagerClassReference.GetMethod ("LoadInterstitialAd").Invoke (null, null);
			}
		}

		protected override void ShowInterstitial ()
		{
			WillShowModalView ();
			amazonManagerClassReference.GetMethod ("ShowInterstitialAd").Invoke (null, null);
			// DidShowModalView is reported as soon as the ShowInterstitialAd call returns, not on
			// a native callback.
			DidShowModalView ();
		}
		
		public void InterstitialAdLoaded (String message)
		{
			LoadedAd ();
		}
		
		public void InterstitialFailedToLoadAd (String message)
		{
			// A case-insensitive "fill" substring marks the failure as AdNotFilled.
			if (message.ToLower ().IndexOf ("fill") > -1) {
				FailedToLoadAd (message, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			} else {
				FailedToLoadAd (message, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}
		
		public void InterstitialAdExpanded (String message)
		{
			// An expanded ad is counted as a click.
			AdClicked ();
		}
		
		public void InterstitialAdDismissed (String message)
		{
			WillHideModalView ();
			DidHideModalView ();
		}
	}
}
