/*
 * Drives a Vungle interstitial entirely through reflection on a VungleManager type found by its
 * assembly-qualified name, so the adapter needs no compile-time reference to it. When the type
 * exists and an app ID is configured, ConfigureVungle binds five of its static events to this
 * instance's handlers by method name. It then calls VungleManager's ConfigureVungle on the Unity
 * main thread. LoadAd checks IsAdCached on the main thread and otherwise waits for the cached-ad
 * or ad-unavailable event. Showing raises WillShowModalView itself; the other modal-view events
 * come from Vungle's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rebar.Util;

namespace Rebar.Sauron 
{
	public class VungleInterstitialAdapter : InterstitialAdAdapter
	{
		System.Type vungleManagerClassReference = null;
		
		public VungleInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			try
			{
				// Type.GetType returns null when the type is absent, and the catch turns load
				// errors into a null reference too; LoadAd then reports either as a failure.
				vungleManagerClassReference = System.Type.GetType("VungleManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			catch (Exception)
			{
			}
			
			if (vungleManagerClassReference != null)
			{				
				ConfigureVungle(config);
			}
		}
		
		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Interstitial; } }
		
		private void ConfigureVungle(Dictionary<string, object> config)
		{
			string appID = config.Get<string>("appID");
			
			if(AdManager.Instance.ShouldLoadSampleAds()) appID = "YOUR_VUNGLE_SAMPLE_APP_ID";
			
			// Without an app ID, no events are bound and Vungle is not configured, though LoadAd
			// still queries IsAdCached.
			if (appID == null || appID.Length == 0 ) return;
			
			EventInfo cachedAdAvailableEvent = 	vungleManagerClassReference.GetEvent("CachedAdAvailableEvent");
			// CreateDelegate binds the named private handler on this instance, whose parameters
			// must match the event's handler type; the null target in AddEventHandler subscribes
			// to a static event.
			Delegate cachedAdAvailableDelegate = Delegate.CreateDelegate(cachedAdAvailableEvent.EventHandlerType, this, "HandleCachedAdAvailableEvent");
			cachedAdAvailableEvent.AddEventHandler(null, cachedAdAvailableDelegate);
			
			EventInfo willShowAdEvent = 	vungleManagerClassReference.GetEvent("WillShowAdEvent");
			Delegate willShowAdDelegate = Delegate.CreateDelegate(willShowAdEvent.EventHandlerType, this, "HandleWillShowAdEvent");
			willShowAdEvent.AddEventHandler(null, willShowAdDelegate);
			
			EventInfo willCloseAdEvent = 	vungleManagerClassReference.GetEvent("WillCloseAdWithViewInfoEvent");
			Delegate willCloseAdDelegate = Delegate.CreateDelegate(willCloseAdEvent.EventHandlerType, this, "HandleWillCloseAdWithViewInfoEvent");
			willCloseAdEvent.AddEventHandler(null, willCloseAdDelegate);
			
			EventInfo willCloseProductSheetEvent = 	vungleManagerClassReference.GetEvent("WillCloseProductSheetEvent");
			Delegate willCloseProductSheetDelegate = Delegate.CreateDelegate(willCloseProductSheetEvent.EventHandlerType, this, "HandleWillCloseProductSheetEvent");
			willCloseProductSheetEvent.AddEventHandler(null, willCloseProductSheetDelegate);
			
			EventInfo onAdUnavailableEvent = 	vungleManagerClassReference.GetEvent("OnAdUnavailableEvent");
			Delegate onAdUnavailableDelegate = Delegate.CreateDelegate(onAdUnavailableEvent.EventHandlerType, this, "HandleOnAdUnavailableEvent");
			onAdUnavailableEvent.AddEventHandler(null, onAdUnavailableDelegate);
			
			// Invoked only after all five handlers are bound, on the Unity main thread.
			ThreadingUtil.Instance.RunOnUnityMainThread(()=>
				vungleManagerClassReference.GetMethod("ConfigureVungle").Invoke(null, new string[]{appID}), 0);
		}
		
		internal override void LoadAd()
		{
			if(vungleManagerClassReference == null) 
			{
				FailedToLoadAd("Couldn't find VungleManager class reference.", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread(() =>
				{
					bool isCached = (bool)vungleManagerClassReference.GetMethod("IsAdCached").Invoke(null, null);
					
					if(isCached)
					{
						notified = true;
						LoadedAd();
					}
					else
					{
						// Not cached yet: the base class starts waiting with 1f as its argument.
						// The result comes through HandleCachedAdAvailableEvent or
						// HandleOnAdUnavailableEvent.
						BeginListeningForAdsLoading(1f);
					}
				}, 0);
			}
		}
		
		public override string Type { get { return "Vungle"; } }
		
		protected override void ShowInterstitial()
		{
			WillShowModalView();

			vungleManagerClassReference.GetMethod("ShowInterstitial").Invoke(null, null);
		}
		
		private void HandleCachedAdAvailableEvent()
		{
			notified = true;
			LoadedAd();
		}
		
		private void HandleWillShowAdEvent()
		{
			DidShowModalView();
		}
		
		private void HandleWillCloseAdWithViewInfoEvent(bool isGoingToDownload)
		{
			// The app will open the store if the user taps the ad, so don't count that against the number of ads they watch here
			if(!isGoingToDownload)
			{
				WillHideModalView();
				DidHideModalView();
			}
		}
		
		private void HandleWillCloseProductSheetEvent()
		{
			WillHideModalView();
			DidHideModalView();
		}
		
		private void HandleOnAdUnavailableEvent(string errorMessage)
		{
			notified = true;
			// Case-insensitive substring test: a message such as "No Fill" lowers to "no fill" and
			// is reported as not filled; any other message counts as a miscellaneous failure.
			if(errorMessage.ToLower().IndexOf("fill") > -1)
			{
				FailedToLoadAd(errorMessage, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			}
			else
			{
				FailedToLoadAd(errorMessage, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}
	}
}
