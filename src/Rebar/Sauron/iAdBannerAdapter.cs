using System;
using System.Collections.Generic;
using UnityEngine;

using Rebar;
using Rebar.Util;

namespace Rebar.Sauron
{
    /// <summary> Ad Adapter for iAd iOS Banner Ad </summary>
    public class iAdBannerAdapter : BannerAdAdapter
    {
		// this is only here to make it compile. iAds never happen on Android
		
        public iAdBannerAdapter (Dictionary<string, object> config) : base (config)
        {
        }

        /// <summary>
        /// This always fails because the adapter has no Android backend; flagging the failure true
        /// is what marks it as a setup fault.
        /// </summary>
        internal override void LoadAd (int maxBannerWidth, int maxBannerHeight)
		{
		    FailedToLoadAd ("Trying to use iAds on Android", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
        }

		public override string Type 
		{
			get { return "iAd"; }
		}
		
		protected override void UnloadAd ()
		{
		}

		protected override void LoadFreshBannerAd (int maxBannerWidth, int maxBannerHeight)
		{
		}

		public override void InstallAdToScreen (int adAlignment, int maxBannerWidth, int maxBannerHeight)
		{
		}

		public override void UpdateViewOnScreen (bool viewOnScreen)
		{
		}
		
		// These are the callbacks from the native ad banner. see ConcreteAppDelegate for the registered bind.
		private void OnBannerLoaded ()
		{
			// This callback is not tied to any load request, so it only runs if native code calls
			// it.
			notified = true;
			LoadedAd ();
		}
		
		private void OnBannerClicked ()
		{
			AdClicked ();
		}
    }
}
