using System;
using System.Collections.Generic;
using ChartboostSDK;
using Rebar;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// Implements the Init, Fetch, and Show functionality, primarily through reflection to the native Chartboost code.
	/// </summary>
	public class ChartboostInterstitialAdapter : InterstitialAdAdapter
	{
		/// <summary>
		/// Chartboost error code treated as no fill; every other code is reported as a general
		/// failure.
		/// </summary>
		private const int NoAdFoundErrorCode = 6;

		private string appID;
		private string appSignature;
		private Type chartboostClass;
		/// <summary>
		/// Set when native initialization throws, so every later LoadAd fails at once instead of
		/// calling a broken SDK.
		/// </summary>
		private bool nativeFailure;

		internal ChartboostInterstitialAdapter (Dictionary<string, object> config) : base (config)
		{
			try {
				chartboostClass = System.Type.GetType ("ChartboostSDK.Chartboost, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {

			}

			
			if (chartboostClass != null) {
				ConfigureChartboost (config);
			}
		}
		
		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				return AnalyticsAdCategory.Interstitial;
			}
		}

		private void ConfigureChartboost (Dictionary<string, object> config)
		{
			appID = config.Get<string, string, object> ("appID", null);
			appSignature = config.Get<string, string, object> ("appSignature", null);

			// Sample credentials replace the configured ones before they are validated.
			if (AdManager.Instance.ShouldLoadSampleAds ()) {
				appID = "CHARTBOOST_SAMPLE_APP_ID";
				appSignature = "CHARTBOOST_SAMPLE_APP_SIGNATURE";
			}

			// With missing credentials no callbacks are bound and the SDK is never initialised,
			// so LoadAd fails at once.
			if (appID == null || appSignature == null || appID.Length == 0 || appSignature.Length == 0) {
				nativeFailure = true;
				return;
			}

			// Registered before the events are bound, so Chartboost can handle back presses even
			// if a later step throws.
			SauronBehaviour.AssignBackButtonOverride (BackPressedInterruptionListener);
			
			//invoke delegates to track events

			var failToLoadEvent = chartboostClass.GetEvent ("didFailToLoadInterstitial");
			// Looked up with NonPublic and Instance flags because the handler is a private
			// instance method.
			var failToLoadHandler = typeof(ChartboostInterstitialAdapter).GetMethod ("DidFailToLoadInterstitialEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var failToLoadDelegate = Delegate.CreateDelegate (failToLoadEvent.EventHandlerType, this, failToLoadHandler);
			failToLoadEvent.AddEventHandler (null, failToLoadDelegate);
			
			var dismiss = chartboostClass.GetEvent ("didDismissInterstitial");
			var dismissDelegate = Delegate.CreateDelegate (dismiss.EventHandlerType, this, "DidDismissInterstitialEvent");
			dismiss.AddEventHandler (null, dismissDelegate);
			
			var close = chartboostClass.GetEvent ("didCloseInterstitial");
			var closeDelegate = Delegate.CreateDelegate (close.EventHandlerType, this, "DidCloseInterstitialEvent");
			close.AddEventHandler (null, closeDelegate);

			var click = chartboostClass.GetEvent ("didClickInterstitial");
			var clickDelegate = Delegate.CreateDelegate (click.EventHandlerType, this, "DidClickInterstitialEvent");
			click.AddEventHandler (null, clickDelegate);

			var cached = chartboostClass.GetEvent ("didCacheInterstitial");
			var cacheDelegate = Delegate.CreateDelegate (cached.EventHandlerType, this, "DidCacheInterstitialEvent");
			cached.AddEventHandler (null, cacheDelegate);

			var show = chartboostClass.GetEvent ("didDisplayInterstitial");
			var showDelegate = Delegate.CreateDelegate (show.EventHandlerType, this, "DidShowInterstitialEvent");
			show.AddEventHandler (null, showDelegate);
			
			try {
				// Only the init call is guarded; a missing event or handler name above throws out
				// of the constructor.
				chartboostClass.GetMethod ("DoInitLikeValdaRelWantsToDo").Invoke (null, new string[] { appID, appSignature });
			} catch (Exception e) {
				nativeFailure = true;
				Debug.LogError ("Unable to initialize chartboost: " + e);
			}

		}

		private void RegisterEvent (string eventName, string delegateName)
		{
			var eventInfo = chartboostClass.GetEvent (eventName);
			var d = Delegate.CreateDelegate (eventInfo.EventHandlerType, this, delegateName);
			eventInfo.AddEventHandler (null, d);
		}
		
		internal override void LoadAd ()
		{
			if (nativeFailure) {
				FailedToLoadAd ("Chartboost native initialization failed.", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
				return;
			}
			
			if (chartboostClass == null) {
				FailedToLoadAd ("Chartboost class was not found.", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
				return;
			}
			
			// An already cached ad is reported as loaded at once without waiting for
			// didCacheInterstitial.
			if ((bool)chartboostClass.GetMethod ("hasInterstitial").Invoke (null, new string[] { "Default" })) {
				LoadedAd ();
			} else {
				chartboostClass.GetMethod ("cacheInterstitial").Invoke (null, new string[] { "Default" });
			}
		}
		
		public override string Type {
			get {
				return "Chartboost";
			}
		}

		protected override void ShowInterstitial ()
		{
			WillShowModalView ();
			if ((bool)chartboostClass.GetMethod ("hasInterstitial").Invoke (null, new string[] { "Default" })) {
				chartboostClass.GetMethod ("showInterstitial").Invoke (null, new string[] { "Default" });
			} else {
				// With nothing cached, a complete show and hide sequence is still sent so the
				// modal state started by WillShowModalView is closed.
				DidShowModalView ();
				WillHideModalView ();
				DidHideModalView ();
			}
		}

		/// <summary>
		/// Returning false leaves the back press to the native Chartboost app when that app is in
		/// use.
		/// </summary>
		private bool BackPressedInterruptionListener ()
		{
			//Chartboost.java - When we return to the main applicaiton, the native instance of the ChartboostView will inform us via EventDispatchQueuedEvents() to tell us to close our view.
			//Rather than do a bunch of reflection to call back from the native java side to the C# side, let's just return if we're using the native Chartboost app, otherwise we can launch the native Chartboost app and close Chartboost out before the close is called.

			if ((bool)chartboostClass.GetMethod ("EscapePressedIsChartboostUsing").Invoke (null, null)) {
				return false;
			}
			return true;
		}
		
		private void DidFailToLoadInterstitialEvent (string location, int errorCode)
		{
			if (errorCode == NoAdFoundErrorCode) {
				FailedToLoadAd ("Chartboost failed to load an ad with error code: " + errorCode, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
			} else {
				FailedToLoadAd ("Chartboost failed to load an ad with error code: " + errorCode, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
			}
		}

		private void DidDismissInterstitialEvent (string location)
		{
			WillHideModalView ();
		}

		private void DidCloseInterstitialEvent (string location)
		{
			DidHideModalView ();
		}

		private void DidClickInterstitialEvent (string location)
		{
			AdClicked ();
			//When an ad is clicked, Chartboost launches a new window for the marketplace, and v3.4.5 and older of the Chartboost SDK do not automatically close the existing Chartboost view like they should.
			//To be safe, we close it out here, since right now this is the last workable callback before we lose this view
			DidHideModalView ();
		}

		private void DidCacheInterstitialEvent (string location)
		{
			LoadedAd ();
		}

		private void DidShowInterstitialEvent (string location)
		{
			DidShowModalView ();
		}
		
		public bool IsImpressionVisible ()
		{
			return (bool)chartboostClass.GetMethod ("isImpressionVisible").Invoke (null, null);
		}
	}
}
