// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): InterstitialAd,
// RewardBasedVideoAd, AdRequest and its Builder, AdFailedToLoadEventArgs and the in-app purchase
// processor interfaces. Every load ends in "No fill" through OnAdFailedToLoad; nothing is ever loaded.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		private AdRequest() { }

		public class Builder
		{
			public Builder AddTestDevice(string deviceId) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public interface ICustomInAppPurchase { }

	public interface ICustomInAppPurchaseProcessor
	{
		void ProcessInAppPurchase(ICustomInAppPurchase purchase);
	}

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		private ICustomInAppPurchaseProcessor purchaseProcessor;

		public InterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request)
		{
			var e = OnAdFailedToLoad;
			if (e != null)
				e(this, new AdFailedToLoadEventArgs { Message = "No fill" });
		}

		public bool IsLoaded() { return false; }

		/// <summary>Nothing is loaded, so nothing opens.</summary>
		public void Show() { }

		public void Destroy() { purchaseProcessor = null; }

		public void SetInAppPurchaseProcessor(ICustomInAppPurchaseProcessor processor) { purchaseProcessor = processor; }
	}

	public class RewardBasedVideoAd
	{
		public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;
		public event EventHandler<EventArgs> OnAdRewarded;

		private RewardBasedVideoAd() { }

		public void LoadAd(AdRequest request, string adUnitId)
		{
			var e = OnAdFailedToLoad;
			if (e != null)
				e(this, new AdFailedToLoadEventArgs { Message = "No fill" });
		}

		public bool IsLoaded() { return false; }

		/// <summary>Nothing is loaded, so nothing opens.</summary>
		public void Show() { }
	}
}
