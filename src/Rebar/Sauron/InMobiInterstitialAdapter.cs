/*
 * Reaches an InMobi ad manager type by reflection to set it up, load interstitials and show them.
 * After the type resolves, the constructor stores appID, calls Init, and registers this adapter
 * through AddListeners. The public on* methods then report load, failure, interaction, show and
 * dismissal to the base adapter. A show is reported in two steps: WillShowModalView when
 * ShowInterstitial is called, and DidShowModalView when onShowInterstitialScreenEvent arrives.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// Implements the Init, Fetch, and Show functionality, primarily through reflection to the native InMobi code.
	/// </summary>
	public class InMobiInterstitialAdapter : InterstitialAdAdapter
	{
		private Type inMobiManagerClassReference;
        /// <summary>
        /// Kept as a field because every LoadInterstitialAd call passes it again.
        /// </summary>
        private string appID;

		public InMobiInterstitialAdapter (Dictionary<string, object> config) : base (config)
		{
			try {
				// Resolves to null, not an exception, when the type is absent, and LoadAd then
				// fails.
				inMobiManagerClassReference = System.Type.GetType ("InMobiAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {

			}

			if (inMobiManagerClassReference != null) {
				ConfigureInMobiInterstitialAdapter (config);
			}
		}
		
		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				return AnalyticsAdCategory.Interstitial;
			}
		}

		public override string Type {
			get {
				return "InMobi";
			}
		}

		private void ConfigureInMobiInterstitialAdapter (Dictionary<string, object> config)
		{
            appID = config.Get<string, string, object>("appID", null);
			// Init is called even when appID is missing from config, in which case it receives
			// null.
			inMobiManagerClassReference.GetMethod ("Init").Invoke (null, new string[] { appID });
			inMobiManagerClassReference.GetMethod ("AddListeners").Invoke (null, new object[] { this });
		}

		internal override void LoadAd ()
		{
			if (inMobiManagerClassReference == null) {
				FailedToLoadAd ("InMobi not included", true, AdAnalytics.AdapterEventTypes.AdMiscFail);
			} else {
				inMobiManagerClassReference.GetMethod ("LoadInterstitialAd").Invoke (null, new object[] { appID });
			}
		}

		protected override void ShowInterstitial ()
		{
			WillShowModalView ();
			// DidShowModalView is not reported here. It waits for onShowInterstitialScreenEvent.
			inMobiManagerClassReference.GetMethod ("ShowInterstitialAd").Invoke (null, null);
		}
		
		public void onDismissInterstitialScreenEvent ()
		{
			WillHideModalView ();
			DidHideModalView ();
		}
		
		/// <summary>
		/// The error text is ignored, so a dismissal with an error closes the view the same way as
		/// a normal one.
		/// </summary>
		public void onDismissInterstitialScreenEventWithError (String error)
		{
			WillHideModalView ();
			DidHideModalView ();
		}
		
		public void onInterstitialFailedEvent (String error)
		{
			// Error text that contains "fill" in any letter case counts as AdNotFilled, and all
			// other text counts as AdMiscFail.
			if (error.ToLower ().IndexOf ("fill") > -1) {
				FailedToLoadAd (error, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			} else {
				FailedToLoadAd (error, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}

		public void onInterstitialInteractionEvent (Dictionary<String, object> data)
		{
			// The interaction data is ignored: any interaction counts as one click.
			AdClicked ();
		}

		public void onInterstitialLoadedEvent ()
		{
			LoadedAd ();
		}

		public void onShowInterstitialScreenEvent ()
		{
			DidShowModalView ();
		}
		
	}
}
