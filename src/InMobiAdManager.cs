using System;
using UnityEngine;


    /// <summary>
    /// InMobi Manager - Event Trigger class for InMobi responder
    /// </summary>
    public static class InMobiAdManager
    {
        /// <summary>
        /// Add function call event to InMobi Interstitial AdPoint to be triggered
        /// plus the failure event, which is passed on to the AdPoint as a string
        /// </summary>
        /// <param name="adapter">Initiator class of AdPoint that implements InMobiInterstitialAdapter</param>
        public static void AddListeners (Rebar.Sauron.InMobiInterstitialAdapter adapter)
        {
            // Each call adds another set of handlers, so calling this twice for one adapter
            // delivers every event to it twice.
            InMobiAndroidManager.onDismissInterstitialScreenEvent += adapter.onDismissInterstitialScreenEvent;
            // Failure events are routed through onInterstitialFailed so the IMErrorCode can be
            // turned into a string before adapters see it.
            InMobiAndroidManager.onInterstitialFailedEvent -= onInterstitialFailed;
            InMobiAndroidManager.onInterstitialFailedEvent += onInterstitialFailed;
            // This private event is the one onInterstitialFailed raises; adapters subscribe to it
            // rather than to the InMobiAndroidManager event.
            onInterstitialFailedEvent += adapter.onInterstitialFailedEvent;            
            InMobiAndroidManager.onInterstitialInteractionEvent += adapter.onInterstitialInteractionEvent;
            InMobiAndroidManager.onInterstitialLoadedEvent += adapter.onInterstitialLoadedEvent;
            InMobiAndroidManager.onShowInterstitialScreenEvent += adapter.onShowInterstitialScreenEvent;
        }
        
        /// <summary>
        /// callback that indicates the InMobi Interstitial AdLoadFailed Event is been triggered
        /// Cast the enum to String then send it to InMobi Interstital AdPoint script
        /// </summary>
        /// <param name="error">IMErrorCode InMobi enumerated Type</param>
        public static void onInterstitialFailed (IMErrorCode error)
        {
            // The null check skips raising the event when no adapter has subscribed.
            if (onInterstitialFailedEvent != null) {
                onInterstitialFailedEvent (error.ToString ());
            }            
        }
        
        /// <summary>
        /// Declared event delegate that be triggered when AdLoadFailed on InMobi is called
        /// </summary>
        private static event System.Action<string> onInterstitialFailedEvent;
        
        /// <summary>
        /// Set only by the first Init; later Init calls with a different ID are ignored.
        /// </summary>
        private static string AppID;
        
        /// <summary>
        /// On Initialization of InMobi, pass the AppID into, since the AppID are different for each app,
        /// AppID will be passed on each Interstital AdPoint init call
        /// </summary>
        /// <param name="appID">AppID for InMobi to identify what AdUnit the business use to collect AD owner objective</param>
        public static void Init (string appID)
        {
            // Only the first Init reaches the SDK, so repeated calls don't initialize it again.
            if(AppID == null) {
                InMobiAndroid.init (appID);
                AppID = appID;                
            }
        }
        
        /// <summary>
        /// Load InMobi Interstital AD call
        /// </summary>
        /// <param name="appID">AppID for InMobi to identify what AdUnit the business use to collect AD owner objective</param>
        public static void LoadInterstitialAd (string appID)
        {
            // Loads with the ID stored by Init, not the argument; before Init this passes null.
            InMobiAndroid.loadInterstitial(AppID);
        }

        /// <summary>
        /// Show loaded InMobi Interstital AD call
        /// Will only called when LoadAd is triggered and event AdLoaded had been triggered
        /// </summary>
        public static void ShowInterstitialAd ()
        {
            InMobiAndroid.showInterstitial ();
        }
    }
