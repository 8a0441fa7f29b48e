/*
 * Adapts a Tapjoy placement, named by the config's "placement" entry, to the interstitial adapter
 * base. LoadAd registers notification observers for the placement and requests content.
 * RequestSuccess and RequestFailed turn the reply into LoadedAd or FailedToLoadAd. After
 * ShowInterstitial, a content-shown notification starts the modal-view events, and either a
 * dismissal or a completed video ends them once, guarded by adShowing.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class TapjoyInterstitialAdapter : InterstitialAdAdapter
	{
		private TapjoyUnity.TJPlacement placement;
		private string placementName;

		private bool adShowing = false;

		/// <summary>
		/// Set while a content request is in flight; LoadAd starts no second request, and
		/// RequestSuccess ignores replies while it is clear.
		/// </summary>
		private bool loadingAd = false;
		
		internal TapjoyInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			ConfigureTapjoy(config);
		}
		
		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Interstitial; } }
		
		private void ConfigureTapjoy(Dictionary<string, object> config)
		{
			this.placementName = config.Get<string>("placement");
		}
		
		internal override void LoadAd()
		{
			// Three outcomes: with no placement name it fails at once; with content already
			// available it reports loaded without a new request; otherwise it creates a fresh
			// placement, unless a request is already running.
			if(string.IsNullOrEmpty(this.placementName))
			{
				FailedToLoadAd("No eventName for Tapjoy ad", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
			}
			else if(this.placement != null && this.placement.IsContentAvailable())
			{
				LoadedAd();
				this.loadingAd = false;
			}
			else if(!this.loadingAd)
			{
				this.placement = TapjoyUnity.TJPlacement.CreatePlacement(this.placementName);
				TapjoyPlacementNotifier.Instance.EnsureInitialized();
				// Observers are registered before RequestContent so the reply cannot arrive
				// unobserved.
				NotificationCenter.DefaultCenter.AddObserver(RequestSuccess, "TapjoyPlacementNotifierRequestSucceeded", placement, false);
				NotificationCenter.DefaultCenter.AddObserver(RequestFailed, "TapjoyPlacementNotifierRequestFailed", placement, false);
				NotificationCenter.DefaultCenter.AddObserver(ContentDidAppear, "TapjoyPlacementNotifierContentShown", placement, false);
				NotificationCenter.DefaultCenter.AddObserver(ContentDidDisappear, "TapjoyPlacementNotifierContentDismissed", placement, false);
				if(TapjoyUnity.Tapjoy.IsConnected)
				{
					this.loadingAd = true;
					this.placement.RequestContent();
				}
				else
				{
					FailedToLoadAd("Tapjoy not connected", false, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
				}
			}
		}
		
		public override string Type { get { return "TapjoyInterstitial"; } }
		
		protected override void ShowInterstitial()
		{
            placement.ShowContent();
            loadingAd = false;
		}
		
		private void RequestSuccess(Notification note)
		{
			if(loadingAd)
			{
				loadingAd = false;
				if( placement.IsContentAvailable() ) 
				{
					LoadedAd();
				}
				else 
				{
					FailedToLoadAd("No content available", false, AdAnalytics.AdapterEventTypes.AdNotFilled);
				}
			}
		}
		
		private void RequestFailed(Notification note)
		{
            FailedToLoadAd(note.UserInfo.Get<string>("error", "No error specified"), false, AdAnalytics.AdapterEventTypes.AdMiscFail);
            loadingAd = false;
		}
		
		private void ContentDidAppear(Notification note)
		{
			this.adShowing = true;
			// Subscribed only while the ad is showing; a completed video counts as the
			// incentivized action and also ends the show.
			TapjoyUnity.Tapjoy.OnVideoComplete += HandleVideoAdCompleted;
			WillShowModalView();
			DidShowModalView();
		}
		
		private void HandleVideoAdCompleted()
		{
			IncentivizedActionCompleted();
            ContentDismissed();
		}
		
		public void ContentDidDisappear(Notification note)
		{
			ContentDismissed();
		}
		
		private void ContentDismissed()
		{
			// adShowing makes the hide events and the unsubscription happen once, even when both
			// video completion and dismissal arrive.
			if(this.adShowing)
			{
				adShowing = false;
				WillHideModalView();
				DidHideModalView();
                TapjoyUnity.Tapjoy.OnVideoComplete -= HandleVideoAdCompleted;
			}
		}
	}
}
