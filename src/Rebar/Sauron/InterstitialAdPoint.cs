using Rebar.Util;
using System;

namespace Rebar.Sauron
{
	/// <summary>
	/// A wrapper class to represent an interstitial ad point specified in the ad delivery configuration and maintain references
	/// to the current ad network adapter.
	/// </summary>
	internal class InterstitialAdPoint : AdPoint
	{
		private bool isShowingInterstitial;
		private bool loadNewInterstitialWhenDone;

		public readonly bool Incentivized;

		internal InterstitialAdPoint(string adPointName, bool incentivized) : base(adPointName)
		{
			Incentivized = incentivized;
			// Incentivized points do not auto-retry. An exhausted pass is reported to AdManager as
			// a failure instead of waiting on a timer.
			RetryAdsAutomatically = !incentivized;
		}
		
		/// <summary>
		/// Returns the current status of the interstitial ad point.
		/// </summary>
		public InterstitialAdPointStatus GetStatus()
		{
			return new InterstitialAdPointStatus(AdPointName, Incentivized, currentAdapter != null && currentAdapter.AdReady, currentAdapter == null ? null : currentAdapter.Type, loadingAdapter == null ? null : loadingAdapter.Type);
		}

		/// <summary>
		/// Ensures that an interrstitial ad is loading at the interstitial ad point.
		/// </summary>
		public void RequestInterstitialAd()
		{
			if (!isShowingInterstitial){
				// A request made while nothing is showing cancels any deferred reload.
				loadNewInterstitialWhenDone = false;
				if (!IsInterstitialAdReady()){
					RequestFreshAd();
				}
			}else{
				// A request during display is deferred until the ad is hidden, when
				// AdapterDidHideModal repeats it.
				loadNewInterstitialWhenDone = true;
			}
		}

		/// <summary>
		/// Returns true if the ad point has an interstitial ad ready to show.
		/// </summary>
		public bool IsInterstitialAdReady()
		{
			if (currentAdapter != null){
				return currentAdapter.AdReady;
			}

			return false;
		}

		/// <summary>
		/// Shows an interstitial ad and removes the interstitial at the first opportunity.  If there was no interstitial ad ready, 
		/// the closing animation will run immediately.
		/// </summary>
		/// <param name="runWhenDone">The animation that is run to dismiss the interstitial ad.</param>
		/// <returns>Returns true if ad was ready, otherwise, false.</returns>
		public bool ShowInterstitialAd(Action runWhenDone)
		{
			if (IsInterstitialAdReady()){
				isShowingInterstitial = true;
				// The display is logged before showing, while currentAdapter still reports this
				// ad's type.
				LogEvent(AdAnalytics.AdPointEventTypes.AdDisplayed, currentAdapter.Type);
				Sauron.Instance.LogVerbose("Displaying interstitial ad of type "+currentAdapter.Type);
				((InterstitialAdAdapter) currentAdapter).DoShowInterstitial(runWhenDone);
				return true;
			}else{
				if (currentAdapter != null){
					LogEvent(AdAnalytics.AdPointEventTypes.AdNotDisplayed, currentAdapter.Type);
				}

				// Even though we didn't show the ad, go ahead and present the animation as though we did
				if (runWhenDone != null){
					// The close callback still runs, so the caller's flow continues as if the ad
					// had been shown and closed.
					ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone);
				}

				return false;
			}
		}

		#region Overrides
		protected override bool DefaultStrictOrdering
		{
			// Incentivized points default to fixed ordering; other points default to weighted
			// random.
			get{ return Incentivized; }
		}

		protected override void AdapterDidHideModal(Notification note)
		{
			base.AdapterDidHideModal(note);
			// This is cleared before the deferred request, so RequestInterstitialAd takes its
			// non-showing branch.
			isShowingInterstitial = false;

			if (loadNewInterstitialWhenDone){
				RequestInterstitialAd();
				loadNewInterstitialWhenDone = false;
			}
		}

		protected override void AdapterAdClicked(Notification note)
		{
			// Clicks are counted only while this point is showing an interstitial.
			if (isShowingInterstitial){
				base.AdapterAdClicked(note);
			}
		}

		protected override void TellAdapterToLoad(AdAdapter adapter)
		{
			// Interstitials take no size, so -1 is passed for both banner dimensions.
			adapter.EnsureAdLoading(-1, -1);
		}
		#endregion
	}
}

public class InterstitialAdPointStatus
{
	public readonly string AdPointName;
	public readonly bool Incentivized;
	public readonly string CurrentAdAdapter;
	public readonly string LoadingAdAdapter;
	public readonly bool HasAd;

	public InterstitialAdPointStatus(string adPointName, bool incentivized, bool hasAd, string currentAdAdapter, string loadingAdAdapter)
	{
		AdPointName = adPointName;
		Incentivized = incentivized;
		HasAd = hasAd;
		CurrentAdAdapter = currentAdAdapter;
		LoadingAdAdapter = loadingAdAdapter;
	}
}
