/*
 * Loads an AdColony type by reflection when it is present and uses it to fetch and show video
 * interstitials, reporting each stage to the base adapter. The constructor resolves the type and,
 * if found, configures the SDK once per process: it wires three static callback fields to this
 * instance and then calls Configure on the Unity main thread. LoadAd either reports an ad that is
 * already available or waits for OnAdAvailabilityChange. ShowInterstitial starts playback, and the
 * video callbacks close the show/hide sequence.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class AdColonyInterstitialAdapter : InterstitialAdAdapter
	{
		/// <summary>
		/// Stays null when the AdColony type cannot be resolved, and LoadAd then fails at once.
		/// </summary>
		private Type adColonyClassReference;

		internal AdColonyInterstitialAdapter (Dictionary<string, object> config) : base (config)
		{
			try {
				adColonyClassReference = System.Type.GetType ("AdColony, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {

			}

			// Without the type nothing is configured, so no AdColony callbacks ever reach this
			// adapter.
			if (adColonyClassReference != null) {
				ConfigureAdColony (config);
			}
		}

		public override AnalyticsAdCategory CurrentAdCategory {
			get {
				return AnalyticsAdCategory.Interstitial;
			}
		}

		/// <summary>
		/// Static, so the flag is shared by every adapter instance: only the first instance to
		/// configure binds the callbacks, and later instances get no AdColony events.
		/// </summary>
		private static bool adColonyConfigured = false;

		private void ConfigureAdColony (Dictionary<string, object> config)
		{
			if (adColonyConfigured) {
				return;
			}

			// Set before the credential checks, so a first attempt with a missing appID or zoneID
			// still blocks every later attempt.
			adColonyConfigured = true;

			String appID = config.Get<string, string, object> ("appID", null);
			if (appID == null || appID.Length == 0) {
				return;
			}
			String zoneID = config.Get<string, string, object> ("zoneID", null);
			if (zoneID == null || zoneID.Length == 0) {
				return;
			}

			// The delegates are built from each field's own declared type and assigned to the
			// static fields, replacing any handler already there.
			var AdAvailabilityChangeDelegate = adColonyClassReference.GetField ("OnAdAvailabilityChange").FieldType;
			var OnAdAvailabilityChangeMethodDelegate = Delegate.CreateDelegate (AdAvailabilityChangeDelegate, this, "OnAdAvailabilityChange");
			adColonyClassReference.GetField ("OnAdAvailabilityChange").SetValue (null, OnAdAvailabilityChangeMethodDelegate);

			var OnVideoStartedDelegate = adColonyClassReference.GetField ("OnVideoStarted").FieldType;
			var OnVideoStartedMethodDelegate = Delegate.CreateDelegate (OnVideoStartedDelegate, this, "OnVideoStarted");
			adColonyClassReference.GetField ("OnVideoStarted").SetValue (null, OnVideoStartedMethodDelegate);

			var OnVideoFinishedDelegate = adColonyClassReference.GetField ("OnVideoFinished").FieldType;
			var OnVideoFinishedMethodDelegate = Delegate.CreateDelegate (OnVideoFinishedDelegate, this, "OnVideoFinished");
			adColonyClassReference.GetField ("OnVideoFinished").SetValue (null, OnVideoFinishedMethodDelegate);

			// Sample credentials replace the configured ones only after the empty checks above
			// have passed.
			if (AdManager.Instance.ShouldLoadSampleAds ()) {
				appID = "ADCOLONY_SAMPLE_APP_ID";
				zoneID = "ADCOLONY_SAMPLE_ZONE_ID";
			}

            string storeExtra = string.Empty;
            storeExtra = ",store:google";
            
			// Configure receives "version:" plus the build number plus ",store:google", the app
			// ID, and a one-element zone array.
			ThreadingUtil.Instance.RunOnUnityMainThread (delegate {
				adColonyClassReference.GetMethod ("Configure").Invoke (null, new object[] {"version:" + BuildInfo.VersionNumber + storeExtra , appID, new string[] {zoneID}});
			});
		}

		internal override void LoadAd ()
		{
			if (adColonyClassReference == null) {
				FailedToLoadAd ("AdColony class was not found.", true, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
				return;
			}

			ThreadingUtil.Instance.RunOnUnityMainThread (delegate {
				// An empty Type array selects the parameterless IsVideoAvailable overload.
				bool isAlreadyLoaded = (bool)adColonyClassReference.GetMethod ("IsVideoAvailable", new Type[] { } ).Invoke (null, null);
				if (isAlreadyLoaded) {
					// The inherited notified flag is set before every LoadedAd or FailedToLoadAd
					// call in this class.
					notified = true;
					LoadedAd ();
				} else {
					BeginListeningForAdsLoading (1.0f);
				}
			});
		}
		
		public override string Type {
			get {
				return "adcolony";
			}
		}

		protected override void ShowInterstitial ()
		{
			WillShowModalView ();
			adColonyClassReference.GetMethod ("ShowVideoAd", new Type[] { }).Invoke (null, null);
		}

		private void OnAdAvailabilityChange (bool available, string zoneId)
		{
			if (available) {
				notified = true;
				LoadedAd ();
			} else {
				// An unavailable zone whose status is still "loading" is ignored, so a later
				// availability change can still report the load.
				string result = (string)adColonyClassReference.GetMethod ("StatusForZone").Invoke (null, new object[] { zoneId });
				if (!result.Equals ("loading")) {
					notified = true;
					// This is a case-insensitive substring test: a status such as "NoFill" lowers
					// to "nofill" and reports AdNotFilled, while "off" reports AdMiscFail.
					if (result.ToLower ().IndexOf ("fill") > -1) {
						FailedToLoadAd (result, false, AdAnalytics.AdapterEventTypes.AdNotFilled);
					} else {
						FailedToLoadAd (result, false, AdAnalytics.AdapterEventTypes.AdMiscFail);
					}
				}
			}
		}

		private void OnVideoStarted ()
		{
			DidShowModalView ();
		}

		/// <summary>
		/// Both hide steps run back to back whatever adShown says.
		/// </summary>
		private void OnVideoFinished (bool adShown)
		{
			WillHideModalView ();
			DidHideModalView ();
		}

	}

}
