using System.Collections.Generic;

namespace Rebar.Sauron
{
	/// <summary> Abstract base class for banner the ad adapters. </summary>
	public abstract class BannerAdAdapter : AdAdapter
	{
		private int adRefreshes;

		// These are the "safe" forms that ensure that the behavior is always correct. The protected versions are
		// called by these methods. If the adapter knows that a derived behavior is already happening,
		// (i.e., didFinishLoadingAd), then it should call the protected methods to avoid infinite recursion.
		internal abstract void LoadAd (int maxBannerWidth, int maxBannerHeight);
		protected abstract void UnloadAd ();
		protected abstract void LoadFreshBannerAd (int maxBannerWidth, int maxBannerHeight);
		public abstract void InstallAdToScreen (int adAlignment, int maxBannerWidth, int maxBannerHeight);
		public abstract void UpdateViewOnScreen (bool viewOnScreen);

		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Banner; } }

		protected BannerAdAdapter (Dictionary<string, object> config) :
			base (config)
		{
		}

		protected override void LoadedAd ()
		{
			// Counts loads since the last request; ads that refresh themselves raise this above 1.
			adRefreshes++;
			base.LoadedAd ();
		}

		/// <summary> Asks the adapter to load an ad after having been loaded already. </summary>
		/// <remarks> This method may not do anything if the ad has already refreshed itself. </remarks>
		public void DoLoadFreshBannerAd (int maxBannerWidth, int maxBannerHeight)
		{
			// A count of 1 is just the load for the last request. A count of 2 or more means the
			// ad has already refreshed itself, so no network request is made.
			if (adRefreshes > 1) // we'll get 1 LoadedAd event after loading it, and that's the event for the request for a fresh ad.
			{
				// this means that we can get fresh ads without actually requesting one. :)
				Sauron.Instance.LogVerbose ("Skipping reload of ad (" + this + ") because it has already refreshed itself since the last refresh request");
				adRefreshes = 0;
				// Reports the ad it already has as a fresh load.
				LoadedAd ();
			}
			else
			{
				// Clears loads that happened while the object was being set up, so they don't
				// count as self-refreshes.
				adRefreshes = 0; // so that internal loads when this object was created don't count
				LoadFreshBannerAd (maxBannerWidth, maxBannerHeight);
			}
		}
		
		public void DoUnloadAd ()
		{
			// The ready flag and counter are cleared before unloading, so the next load starts
			// from zero.
			AdReady = false;
			adRefreshes = 0;
			UnloadAd ();
		}
	}
}
