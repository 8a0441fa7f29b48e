/*
 * Wraps one ConcreteAd per adapter as a banner. Load requests become RequestAd, the ad's success
 * and failure events become LoadedAd and FailedToLoadAd, and showing or hiding goes to Show and
 * Hide.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
    /// <summary> Ad Adapter for Concrete In-House Banner Ad </summary>
    public class ConcreteBannerAdapter : BannerAdAdapter
    {
        private ConcreteAd ad;

        /// <summary>
        /// These are static, so every instance shares them, and they are read at each Show call.
        /// </summary>
        public static string SortingLayerName;
        public static LayerMask GameObjectLayer;

        public ConcreteBannerAdapter (Dictionary<string, object> config, AdPoint adPoint) : base (config)
        {
            // The config's "adPoint" entry wins; if it is missing or empty, the owning ad point's
            // name is used.
            string adPointName = config.Get<string, string, object>("adPoint", string.Empty);
            if (string.IsNullOrEmpty(adPointName))
                adPointName = adPoint.AdPointName;
            
            ad = new ConcreteAd(adPointName, true);
            ad.AdLoadSucceeded += HandleAdLoadSucceeded;
            ad.AdLoadFailed += HandleAdLoadFailed;
        }

        internal override void LoadAd (int maxBannerWidth, int maxBannerHeight)
        {
            ad.RequestAd();
        }

        private void HandleAdLoadSucceeded(object sender, ConcreteAd.AdLoadEventArgs e)
        {
            LoadedAd();
        }

        private void HandleAdLoadFailed(object sender, ConcreteAd.AdLoadEventArgs e)
        {
            // Only this exact error text counts as no fill. Any other text, including the same
            // words in different casing, is a misc failure.
            if (e.Error == "No available ad inventory")
            {
                FailedToLoadAd (e.Error, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
            }
            else
            {
                FailedToLoadAd (e.Error, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
            }
        }

        public override string Type 
        {
            get { return "ConcreteAd"; }
        }

        protected override void UnloadAd ()
        {
            ad.UnloadAd ();
        }

        /// <summary>
        /// Sizes are ignored here as in LoadAd; both just request another ad.
        /// </summary>
        protected override void LoadFreshBannerAd (int maxBannerWidth, int maxBannerHeight)
        {
            ad.RequestAd();
        }

        public override void InstallAdToScreen (int adAlignment, int maxBannerWidth, int maxBannerHeight)
        {
            // Makes the same call as UpdateViewOnScreen(true): Vector2.zero, 0, the shared layers
            // and null, with the LayerMask passed as its int value.
            ad.Show (Vector2.zero, 0, SortingLayerName, (int)GameObjectLayer, null);
        }

        public override void UpdateViewOnScreen (bool viewOnScreen)
        {
            if (viewOnScreen)
            {
                ad.Show(Vector2.zero, 0, SortingLayerName, (int)GameObjectLayer, null);
            }
            else
            {
                ad.Hide();
            }
        }
    }
}
