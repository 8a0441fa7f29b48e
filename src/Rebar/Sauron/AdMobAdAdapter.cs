/*
 * Two banner adapters reach an AdMob or an Amazon manager class only through reflection, finding
 * it by name at run time. If the class is absent, the adapter stays unconfigured and LoadAd
 * reports a failure. Configuring hooks private handlers to the manager's static events and then
 * passes the key or app ID to the manager. After that, load, unload, show and visibility requests
 * become static method invocations, and the handlers turn the manager's events into the base
 * class's loaded, failed, click and modal-view calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
    /// <summary> Ad Adapter for AdMob Android Banner Ad </summary>
    public class AdMobBannerAdapter : BannerAdAdapter
    {
    	/// <summary>
    	/// Null when the manager type cannot be found, a case that LoadAd reports as a failure.
    	/// </summary>
    	private Type admobManagerClassReference;
    	
        public AdMobBannerAdapter (Dictionary<string, object> config) : base (config)
        {
			try
			{
			    // Type.GetType returns null instead of throwing when the type is not in the named
			    // assembly, so the catch only covers other lookup errors.
			    admobManagerClassReference = System.Type.GetType("AdMobManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			catch (Exception)
			{
			}
			
			if (admobManagerClassReference != null)
		    	ConfigureAdMob (config);
        }
        
        void ConfigureAdMob (Dictionary<string, object> config)
        {
            // Reads the "key" entry of the adapter config, with null passed as the fallback.
            string key = config.Get<string, string, object>("key", null);
            // In sample mode the configured key is replaced, so the empty check below never stops
            // configuration.
            if (AdManager.Instance.ShouldLoadSampleAds())
                key = "YOUR_ADMOB_SAMPLE_PUBLISHER_ID";
  			// Without a key, no event is hooked and the manager is not configured, yet LoadAd will
  			// still invoke the manager because the type was found.
  			if (key == null || key.Length == 0) 
				return;
			
			// Each handler name must match a method of this class whose signature fits the event's
			// handler type, or CreateDelegate throws. Passing null to AddEventHandler targets the
			// static event.
			System.Reflection.EventInfo didReceiveAdEvent = admobManagerClassReference.GetEvent ("ReceiveAdEvent");
	        Delegate didReceiveAd = Delegate.CreateDelegate (didReceiveAdEvent.EventHandlerType, this, "HandleReceiveAdEvent"); 
			didReceiveAdEvent.AddEventHandler(null, didReceiveAd);
			
			System.Reflection.EventInfo failedToReceiveAdEvent = admobManagerClassReference.GetEvent ("FailedToReceiveAdEvent");
	        Delegate failedToReceiveAd = Delegate.CreateDelegate (failedToReceiveAdEvent.EventHandlerType, this, "HandleFailedToReceiveAdEvent"); 
			failedToReceiveAdEvent.AddEventHandler(null, failedToReceiveAd);
                                     
			System.Reflection.EventInfo willPresentScreenEvent = admobManagerClassReference.GetEvent ("WillPresentScreenEvent");
	        Delegate willPresentScreen = Delegate.CreateDelegate (willPresentScreenEvent.EventHandlerType, this, "HandleWillPresentScreenEvent"); 
			willPresentScreenEvent.AddEventHandler(null, willPresentScreen);
			
			System.Reflection.EventInfo didDismissScreenEvent = admobManagerClassReference.GetEvent ("DidDismissScreenEvent");
	        Delegate didDismissScreen = Delegate.CreateDelegate (didDismissScreenEvent.EventHandlerType, this, "HandleDidDismissScreenEvent"); 
			didDismissScreenEvent.AddEventHandler(null, didDismissScreen);
			
			System.Reflection.EventInfo willDismissScreenEvent = admobManagerClassReference.GetEvent ("WillDismissScreenEvent");
	        Delegate willDismissScreen = Delegate.CreateDelegate (willDismissScreenEvent.EventHandlerType, this, "HandleWillDismissScreenEvent"); 
			willDismissScreenEvent.AddEventHandler(null, willDismissScreen);
			
			System.Reflection.EventInfo willLeaveAppEvent = admobManagerClassReference.GetEvent ("WillLeaveApplicationEvent");
	        Delegate willLeaveApp = Delegate.CreateDelegate (willLeaveAppEvent.EventHandlerType, this, "HandleWillLeaveApplicationEvent"); 
			willLeaveAppEvent.AddEventHandler(null, willLeaveApp);
       
	        // Configuration runs after all event hooks, so any callback raised while configuring
	        // already reaches this adapter.
	        System.Reflection.MethodInfo configureAdMobAdMethod = admobManagerClassReference.GetMethod("ConfigureAdMobAd");
	        configureAdMobAdMethod.Invoke(null, new string[]{key});
        }
		
		internal override void LoadAd (int maxBannerWidth, int maxBannerHeight)
		{
            // A missing manager class is reported through FailedToLoadAd rather than as an
            // exception, and nothing is invoked.
            if (admobManagerClassReference == null)
            {
                FailedToLoadAd ("AdMob class was not found.", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
                return;
            }
            
            // The banner sizes are not passed on; the manager's LoadAd is invoked with no
            // arguments.
            System.Reflection.MethodInfo loadAdMethod = admobManagerClassReference.GetMethod("LoadAd");
            loadAdMethod.Invoke(null, null);
        }

		public override string Type 
		{
			get { return "AdMob"; }
		}
		
		/// <summary>
		/// Maps to the manager's UnloadAd. BannerAdAdapter.DoUnloadAd clears AdReady and the
		/// refresh count before calling this.
		/// </summary>
		protected override void UnloadAd ()
		{
            System.Reflection.MethodInfo unloadAdMethod = admobManagerClassReference.GetMethod("UnloadAd");
            unloadAdMethod.Invoke(null, null);
		}

		/// <summary>
		/// A fresh load uses the same manager LoadAd call as a first load.
		/// BannerAdAdapter.DoLoadFreshBannerAd decides whether this runs at all.
		/// </summary>
		protected override void LoadFreshBannerAd (int maxBannerWidth, int maxBannerHeight)
		{
            System.Reflection.MethodInfo loadAdMethod = admobManagerClassReference.GetMethod("LoadAd");
            loadAdMethod.Invoke(null, null);
		}

		/// <summary>
		/// Alignment and sizes are ignored, because the manager's ShowAd is invoked without
		/// arguments.
		/// </summary>
		public override void InstallAdToScreen (int adAlignment, int maxBannerWidth, int maxBannerHeight)
		{
			System.Reflection.MethodInfo showAdMethod = admobManagerClassReference.GetMethod ("ShowAd");
	        showAdMethod.Invoke(null, null);
		}

		// This may get called while the ad is loading since we load it off screen in order to get it on screen faster.
		public override void UpdateViewOnScreen (bool viewOnScreen)
		{
			System.Reflection.MethodInfo setViewOnScreenMethod = admobManagerClassReference.GetMethod ("SetViewOnScreen");
	        setViewOnScreenMethod.Invoke(null, new object[]{viewOnScreen});
		}

		/// <summary>
		/// Each receive goes through LoadedAd, whose count BannerAdAdapter uses. After more than
		/// one load since the last fresh request, the next fresh request is answered without
		/// loading.
		/// </summary>
		private void HandleReceiveAdEvent ()
		{
			LoadedAd ();
		}
		
		/// <summary>
		/// Lowercasing first makes "No Fill" and "NO FILL" match as well. "Network error" contains
		/// no "fill" and counts as a misc failure.
		/// </summary>
		private void HandleFailedToReceiveAdEvent (string errorMessage)
		{
			// an error message containing 'fill' counts as no fill
			if (errorMessage.ToLower().IndexOf("fill") > -1)
	            FailedToLoadAd (errorMessage, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			else
	            FailedToLoadAd (errorMessage, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
		}
		
		/// <summary>
		/// The manager raises one event for presenting, so the will and did show calls are made
		/// back to back, in that order.
		/// </summary>
		private void HandleWillPresentScreenEvent ()
		{
			// this also marks visibleness, in iOS when the ad starts loading.
			WillShowModalView ();
			DidShowModalView ();
		}
		
		private void HandleDidDismissScreenEvent ()
		{
			DidHideModalView ();
		}
		
		private void HandleWillDismissScreenEvent ()
		{
			WillHideModalView ();
		}
		
		/// <summary>
		/// Leaving the app is treated as the modal view closing, so both hide calls run, will
		/// before did.
		/// </summary>
		private void HandleWillLeaveApplicationEvent ()
		{
			WillHideModalView ();
			DidHideModalView ();
		}
    }
}
namespace Rebar.Sauron
{
    /// <summary> Ad Adapter for Amazon Android Banner Ad </summary>
    public class AmazonBannerAdapter : BannerAdAdapter
    {
		private Type amazonManagerClassReference;
		
        public AmazonBannerAdapter(Dictionary<string, object> config) : base (config)
        {
			try
			{
			    amazonManagerClassReference = System.Type.GetType("AmazonAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			catch (Exception)
			{
			}
			
			if (amazonManagerClassReference != null)
        		ConfigureAmazonBannerAdapter (config);
        }

        void ConfigureAmazonBannerAdapter (Dictionary<string, object> config)
        {
			// Reads "appID" rather than "key", then follows the same order as the AdMob adapter:
			// sample override, empty check, event hooks, then ConfigureAmazonAd.
			string appId = config.Get<string, string, object>("appID", null);

            if (AdManager.Instance.ShouldLoadSampleAds())
                appId = "YOUR_AMAZON_SAMPLE_APP_KEY";

  			if (appId == null || appId.Length == 0) 
				return;

			System.Reflection.EventInfo didCollapseEvent = amazonManagerClassReference.GetEvent ("AdViewDidCollapseEvent");
	        Delegate didCollapseAd = Delegate.CreateDelegate (didCollapseEvent.EventHandlerType, this, "HandleAdViewDidCollapseEvent"); 
			didCollapseEvent.AddEventHandler(null, didCollapseAd);
			
			System.Reflection.EventInfo didFailToLoadEvent = amazonManagerClassReference.GetEvent ("AdViewDidFailToLoadEvent");
	        Delegate didFailToLoad = Delegate.CreateDelegate (didFailToLoadEvent.EventHandlerType, this, "HandleAdViewDidFailToLoadEvent"); 
			didFailToLoadEvent.AddEventHandler(null, didFailToLoad);
                                     
			System.Reflection.EventInfo didLoadEvent = amazonManagerClassReference.GetEvent ("AdViewDidLoadEvent");
	        Delegate didLoad = Delegate.CreateDelegate (didLoadEvent.EventHandlerType, this, "HandleAdViewDidLoadEvent"); 
			didLoadEvent.AddEventHandler(null, didLoad);
			
			System.Reflection.EventInfo willExpandEvent = amazonManagerClassReference.GetEvent ("AdViewWillExpandEvent");
	        Delegate willExpand = Delegate.CreateDelegate (willExpandEvent.EventHandlerType, this, "HandleAdViewWillExpandEvent"); 
			willExpandEvent.AddEventHandler(null, willExpand);

	        System.Reflection.MethodInfo configureAmazonAdMethod = amazonManagerClassReference.GetMethod("ConfigureAmazonAd");
	        configureAmazonAdMethod.Invoke(null, new string[]{appId});
			
            // The sample flag reaches the manager only after ConfigureAmazonAd has run, and only
            // when sample mode is on. It is never sent as false.
            if (AdManager.Instance.ShouldLoadSampleAds())
            {
                System.Reflection.MethodInfo setShouldLoadSampleAdsMethod = amazonManagerClassReference.GetMethod("SetShouldLoadSampleAds");
                setShouldLoadSampleAdsMethod.Invoke(null, new object[]{true});
            }
		}
		
		internal override void LoadAd (int maxBannerWidth, int maxBannerHeight)
		{
            if (amazonManagerClassReference == null)
            {
                FailedToLoadAd ("Amazon class was not found.", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
                return;
            }
            
            CallAmazonLoadAd (maxBannerWidth, maxBannerHeight);
        }

		public override string Type 
		{
			get { return "Amazon"; }
		}
		
		/// <summary>
		/// Only the width is passed through, and the height argument is always 50, so a call with
		/// 320 and 100 invokes LoadAd(320, 50).
		/// </summary>
		private void CallAmazonLoadAd (int maxBannerWidth, int maxBannerHeight)
		{
            System.Reflection.MethodInfo amazonLoadAdMethod = amazonManagerClassReference.GetMethod("LoadAd");
            amazonLoadAdMethod.Invoke(null, new object[]{maxBannerWidth,50});
		}
		
		protected override void UnloadAd ()
		{
            System.Reflection.MethodInfo unloadAdMethod = amazonManagerClassReference.GetMethod("UnloadAd");
            unloadAdMethod.Invoke(null, null);
		}

		/// <summary>
		/// Fresh loads share CallAmazonLoadAd with first loads, so they also get the fixed height.
		/// </summary>
		protected override void LoadFreshBannerAd (int maxBannerWidth, int maxBannerHeight)
		{
			CallAmazonLoadAd (maxBannerWidth, maxBannerHeight);
		}

		public override void InstallAdToScreen (int adAlignment, int maxBannerWidth, int maxBannerHeight)
		{
			System.Reflection.MethodInfo showAdMethod = amazonManagerClassReference.GetMethod ("ShowAd");
	        showAdMethod.Invoke(null, null);
		}

		// This may get called while the ad is loading since we load it off screen in order to get it on screen faster.
		public override void UpdateViewOnScreen (bool viewOnScreen)
		{
			System.Reflection.MethodInfo setViewOnScreenMethod = amazonManagerClassReference.GetMethod ("SetViewOnScreen");
	        setViewOnScreenMethod.Invoke(null, new object[]{viewOnScreen});
		}

		/// <summary>
		/// A collapse ends the view opened in HandleAdViewWillExpandEvent, so both hide calls are
		/// sent.
		/// </summary>
		private void HandleAdViewDidCollapseEvent ()
		{
			WillHideModalView ();
			DidHideModalView ();
		}
		
		/// <summary>
		/// Uses the same fill test as the AdMob handler: "no fill" gives AdNotFilled, and any
		/// message without "fill" gives AdMiscFail.
		/// </summary>
		private void HandleAdViewDidFailToLoadEvent (string errorMessage)
		{
			// an error message containing 'fill' counts as no fill
			if (errorMessage.ToLower().IndexOf("fill") > -1)
	            FailedToLoadAd (errorMessage, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			else
	            FailedToLoadAd (errorMessage, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
		}
		
		private void HandleAdViewDidLoadEvent ()
		{
			LoadedAd ();
		}
		
		/// <summary>
		/// An expansion is counted as a click before the show calls.
		/// </summary>
		private void HandleAdViewWillExpandEvent ()
		{
			AdClicked ();
			WillShowModalView (); // we can't actually notice when this happens, since we never know its actual frame.
			DidShowModalView ();
		}
    }
}
