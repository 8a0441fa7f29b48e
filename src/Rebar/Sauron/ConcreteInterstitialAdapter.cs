/*
 * Adapts a ConcreteAd object to the interstitial adapter interface. ConcreteAd does the requesting
 * and drawing, and each of its events is forwarded to the matching base callback. The ad point
 * name comes from config key "adPoint", or from the supplied AdPoint when that key is missing or
 * empty. Static layer, sorting and parent settings, set through SetupAdPoint, are shared by every
 * instance and used on each show.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	public class ConcreteInterstitialAdapter : InterstitialAdAdapter
	{
		/// <summary>
		/// Shared by all instances. SetupAdPoint should run before any ShowInterstitial, or Show
		/// receives unset values.
		/// </summary>
		public static string SortingLayerName;
		public static LayerMask GameObjectLayer;
		public static Transform AdParent;

		private ConcreteAd ad;

		public ConcreteInterstitialAdapter (Dictionary<string, object> config, AdPoint adPoint) : base (config)
		{
			string adPointName = config.Get<string, string, object> ("adPoint", string.Empty);
			// A missing key and an empty string both fall back to adPoint.AdPointName, so adPoint
			// must not be null in either case.
			if (string.IsNullOrEmpty (adPointName)) {
				adPointName = adPoint.AdPointName;
			}
			this.ad = new ConcreteAd (adPointName, true);
			this.ad.AdLoadSucceeded += HandleAdLoadSucceeded;
			this.ad.AdLoadFailed += HandleAdLoadFailed;
			this.ad.WillShow += HandleWillShow;
			this.ad.DidShow += HandleDidShow;
			this.ad.WillClose += HandleWillClose;
			this.ad.DidClose += HandleDidClose;
			this.ad.AdClicked += HandleAdClicked;
		}

		public static void SetupAdPoint (string sortingLayerName, LayerMask gameObjectLayer, Transform parent)
		{
			SortingLayerName = sortingLayerName;
			GameObjectLayer = gameObjectLayer;
			AdParent = parent;
		}

		internal override void LoadAd ()
		{
			// Every call sends a new request. No check is made for an ad that has already loaded.
			this.ad.RequestAd ();
		}

		public override string Type {
			get {
				return "ConcreteAdInterstitial";
			}
		}
		
		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				// Reported as Promotional, while the other adapters here report Interstitial.
				return AnalyticsAdCategory.Promotional;
			}
		}
		
		public ConcreteAd Ad {
			get {
				return this.ad;
			}
		}
		
		private void HandleAdLoadSucceeded (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			this.LoadedAd ();
		}

		private void HandleAdLoadFailed (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			// This is an exact, case-sensitive match on one message, unlike the "fill" substring
			// test used by other adapters.
			if (e.Error == "No available ad inventory") {
				FailedToLoadAd (e.Error, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			} else {
				FailedToLoadAd (e.Error, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}

		private void HandleWillShow (object sender, EventArgs e)
		{
			WillShowModalView ();
		}

		private void HandleDidShow (object sender, EventArgs e)
		{
			DidShowModalView ();
		}

		private void HandleWillClose (object sender, EventArgs e)
		{
			WillHideModalView ();
		}

		private void HandleDidClose (object sender, EventArgs e)
		{
			DidHideModalView ();
		}

		private void HandleAdClicked (object sender, ConcreteAd.AdClickedEventArgs e)
		{
			AdClicked ();
		}

		protected override void ShowInterstitial ()
		{
			// The LayerMask converts to its integer mask value.
			this.ad.Show (Vector2.zero, 0, SortingLayerName, (int)GameObjectLayer, AdParent);
		}
	}
}
