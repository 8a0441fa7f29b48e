/*
 * Manages interstitial and incentivized ads. It is a singleton that creates one ad point per name
 * and caches ad network adapters by type, building them from the loaded configuration.
 * Interstitial display is rate-limited by a configurable interval, counted from the last display
 * or from startup. Incentivized requests keep one pending callback per ad point, and the ad point
 * events below resolve it. Pause, resume and configuration-refresh events are passed on to every
 * interstitial ad point.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron {
	public class AdManager 
	{
		/// <summary>
		/// Set by the private constructor, so it stays null until Initialize runs.
		/// </summary>
		public static AdManager Instance {get; private set;}

		public const string RatedChangedNotification = "AdManagerRatedChangedNotification";
		private const string LastRatedVersionKey = "lastRatedVersion";
		
		/// <summary>
		/// Ad network adapters keyed first by type and then by ad point name. Single-instance types
		/// use the empty-string key.
		/// </summary>
		private bool rated;

		private Dictionary<string, InterstitialAdPoint> interstitialPoints;
		private Dictionary<string, Dictionary<string, AdAdapter>> loadedAdapters;
		/// <summary>
		/// The zeroth time is the startup time until the first timed display, when it is reset to
		/// 0. After that the last display time is the only one that matters.
		/// </summary>
		private float zerothInterstitialDisplayedTime, lastInterstitialDisplayedTime;
		
		internal static void Initialize() {
			new AdManager();
		}
		
		private AdManager() {
			Instance = this;

			loadedAdapters = new Dictionary<string, Dictionary<string, AdAdapter>>();
			interstitialPoints = new Dictionary<string, InterstitialAdPoint>();

			// Starting the interval clock at construction makes the first interstitial wait a full
			// interval after startup.
			zerothInterstitialDisplayedTime = Time.time;
			
			Aragog aragog = Aragog.Instance;
			aragog.OnResume += () => HandleOnApplicationPauseEvent(true);
			aragog.OnPause += () => HandleOnApplicationPauseEvent(false);

			NotificationCenter.DefaultCenter.AddObserver(AppConfigRefreshed, Sauron.ConfigurationLoadedNotification, null, false);

			var config = Sauron.Instance.GetConfig();
			if(config != null) {
				// Only runs when a configuration already exists. Any exception from loading is
				// discarded so that construction still completes.
				try { ForceLoadAdapter("Chartboost"); } 
				catch(Exception) { }
			}
		}

		/// <summary>
		/// Walks every entry under "adPoints" and stops at the first one whose configs contain the
		/// requested type. Missing sections fall back to an empty dictionary, so absent config
		/// creates nothing.
		/// </summary>
		private void ForceLoadAdapter(string type) {
			var config = Sauron.Instance.GetConfig ();
			
			var empty = new Dictionary<string, object>();
			var adPointsDict = config.Get<Dictionary<string, object>>("adPoints", empty);
			
			foreach(var adpoint in adPointsDict.Keys){
				if (ForceLoadAdapter(type, adPointsDict.Get<Dictionary<string,object>>(adpoint, empty), empty))
					break;
			}
		}

		/// <summary>
		/// Returns true as soon as one placement config has a matching "type" and an adapter is
		/// requested for it. The ad point is passed as null, which works only for single-instance
		/// types like Chartboost.
		/// </summary>
		private bool ForceLoadAdapter(string type, Dictionary<string, object> adPointInfo, Dictionary<string, object> emptyDict) {
			var configsDict = adPointInfo.Get<Dictionary<string, object>>("configs", emptyDict);
			
			foreach(string placementId in configsDict.Keys) {
				var candidate = configsDict.Get<Dictionary<string, object>>(placementId, emptyDict);
				if (candidate.Get<string>("type", string.Empty).Equals(type)) {
					GetAdapter (null, type, candidate);
					return true;
				}
			}
			return false;
		}
		
		private enum CreationRule {OnlyOne, OnePerAdPoint}
		private Dictionary<string, CreationRule> creationRules = new Dictionary<string, CreationRule>{
				{"AdMobInterstitial", CreationRule.OnePerAdPoint },
				{"TapjoyInterstitial", CreationRule.OnePerAdPoint }
			};
		
		/// <summary>
		/// Any type not listed in creationRules, including unknown strings, shares a single
		/// adapter.
		/// </summary>
		private CreationRule GetCreationRule(string type) {
			CreationRule rule;
			if (creationRules.TryGetValue(type, out rule))
				return rule;
			return CreationRule.OnlyOne;
		}
		
		/// <summary>
		/// Looks up a cached adapter under the key chosen by the creation rule and builds one on a
		/// miss. For example, two ad points asking for "AdMobInterstitial" get two adapters, while
		/// two asking for "Vungle" share one. For OnePerAdPoint types, adPoint must be non-null.
		/// </summary>
		internal AdAdapter GetAdapter(AdPoint adPoint, string type, Dictionary<string, object> config) {
			var creationRule = GetCreationRule(type);
			Dictionary<string, AdAdapter> adapters;
			if (!loadedAdapters.TryGetValue(type, out adapters))
				adapters = new Dictionary<string, AdAdapter>();
			
			AdAdapter adapter = null;
			switch(creationRule) {
			case CreationRule.OnlyOne:
				adapters.TryGetValue("", out adapter);
				break;
			case CreationRule.OnePerAdPoint:
				adapters.TryGetValue(adPoint.AdPointName, out adapter);
				break;
			}
			
			// An unrecognised type leaves adapter null, so nothing is cached and null is returned.
			if (adapter == null) {
				if (type.Equals("adcolony"))
					adapter = new AdColonyInterstitialAdapter(config);
				else if (type.Equals("Vungle"))
					adapter = new VungleInterstitialAdapter(config);
				else if (type.Equals("Chartboost"))
					adapter = new ChartboostInterstitialAdapter(config);
				else if (type.Equals("TapjoyInterstitial"))
					adapter = new TapjoyInterstitialAdapter(config);
				else if (type.Equals("AmazonInterstitial"))
					adapter = new AmazonInterstitialAdapter(config);
				else if (type.Equals("InMobiInterstitial"))
					adapter = new InMobiInterstitialAdapter(config);
				else if (type.Equals("AdMobInterstitial"))
					adapter = new AdMobInterstitialAdapter(config);
				else if (type.Equals("AdMobVideo"))
					adapter = new AdMobVideoAdapter(config);
				else if (type.Equals("ConcreteAdInterstitial"))
					adapter = new ConcreteInterstitialAdapter(config, adPoint);

				if (adapter != null) {
					switch(creationRule) {
					case CreationRule.OnlyOne:
						adapters[""] = adapter;
						break;
					case CreationRule.OnePerAdPoint:
						adapters[adPoint.AdPointName] = adapter;
						break;
					}
					// The per-type dictionary is stored only once an adapter has been added to it.
					loadedAdapters[type] = adapters;
				}
			}
			return adapter;
		}

		
		private void AppConfigRefreshed(Notification note) {
			foreach(var adPoint in interstitialPoints.Values) 
				adPoint.AppConfigRefreshed();
		}

		
		private void HandleOnApplicationPauseEvent(bool paused) {
			foreach(var adPoint in interstitialPoints.Values) 
				adPoint.HandleOnApplicationPauseEvent(paused);
		}
		
		/// <summary>
		/// Creating the ad point also starts a load request, and each later call requests again.
		/// </summary>
		public void EnsureInterstitialLoading(string adPointName) {
			GetOrCreateInterstitialAdPoint(adPointName, false);
		}

		public bool IsInterstitialReady(string adPointName) {
			var existing = interstitialPoints.Get(adPointName, (InterstitialAdPoint)null);
			return existing != null ? existing.IsInterstitialAdReady() : false;
		}

		/// <summary>
		/// A display needs forceDisplay (or ShouldShowAds) and either skipTimer or an elapsed
		/// interval above the timeout. In every other case, runWhenDone is queued on the main
		/// thread instead.
		/// </summary>
		public void ShowInterstitial(string adPointName, Action runWhenDone, bool forceDisplay, bool skipTimer = false) {
			
			if(forceDisplay || ShouldShowAds()) {
				var adPoint = GetOrCreateInterstitialAdPoint(adPointName, false);
				var configForAdPoint = GetConfigForAdPoint(adPointName);
				int interstitialAdTimeout = GetInterstitialAdTimeout(configForAdPoint);
				float currentTime = Time.time;
				// For example, with the manager created at t=5 and a 60-second timeout, a call at
				// t=50 gives 45, which does not exceed 60, so no ad is shown.
				float mostRecentInterstitialDisplayedTime = Math.Max(lastInterstitialDisplayedTime, zerothInterstitialDisplayedTime);
				float timeSinceLastInterstitialAd = currentTime - mostRecentInterstitialDisplayedTime;
				
				if(skipTimer || timeSinceLastInterstitialAd > interstitialAdTimeout) {
					
					if (adPoint.ShowInterstitialAd(runWhenDone)) {
						// A display with skipTimer leaves the interval clock unchanged, so it does
						// not delay the next timed interstitial.
						if (!skipTimer) {
							zerothInterstitialDisplayedTime = 0f;
							lastInterstitialDisplayedTime = currentTime;
						}
						
						int adTimeout = GetInterstitialAdTimeout(configForAdPoint);
						// The reload is scheduled 60 seconds before the next allowed display, but
						// never sooner than 10 seconds. A 180 timeout waits 120 seconds, and a 60
						// timeout waits 10.
						ThreadingUtil.Instance.RunOnUnityMainThread(() => adPoint.RequestInterstitialAd(), Math.Max(adTimeout - 60, 10));
					}
					// Once a display is attempted, runWhenDone has been handed to the ad point and
					// is not queued here.
					return;
				}
			}

			if (runWhenDone != null)
				ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone, 0f);
		}

		public void EnsureIncentivizedInterstitialLoading(string adPointName) {
			GetOrCreateInterstitialAdPoint(adPointName, true);
		}

		public InterstitialAdPointStatus GetAdPointStatus(string adPointName) {
			var adPoint = interstitialPoints.Get(adPointName, (InterstitialAdPoint)null);
			if (adPoint == null)
				return null;
			
			return adPoint.GetStatus();
		}

		/// <summary>
		/// Throws if an existing ad point is reused with the other incentivized setting. A request
		/// is issued on every call, whether the point is new or cached.
		/// </summary>
		private InterstitialAdPoint GetOrCreateInterstitialAdPoint(string adPointName, bool incentivized) {
			var adPoint = interstitialPoints.Get(adPointName, (InterstitialAdPoint)null);
			if (adPoint == null) {
				adPoint = new InterstitialAdPoint(adPointName, incentivized);
				interstitialPoints.Put(adPointName, adPoint);
			}
			if (adPoint.Incentivized != incentivized)
				throw new System.InvalidOperationException("Ad point " + adPointName + " earlier initialized as " 
					+ (!incentivized ? "an " : "a non-") + "incentivized ad point is being used as " 
					+ (incentivized ? "an " : "a non-") + "incentivized ad point. This is not supported or allowed.");
			adPoint.RequestInterstitialAd();
			return adPoint;
		}
		
		private bool ShouldShowAds() {
			return false;
		}

		private int GetLastBuildNumber() {
			return BuildInfo.BuildNumber;
		}
		
		private Dictionary<string, object> GetConfigForAdPoint(string adPointName) {
			var config = Sauron.Instance.GetConfig();
			return config != null ? config.GetChildDictionary("adPoints", adPointName, "app") : null;
		}
		
		/// <summary>
		/// Merges app-wide "adInfo" with the ad point's config. Before any timed display, it tries
		/// "firstTimeInterval" (only when the build number is 0), then "startAppTimeInterval", then
		/// "timeInterval".
		/// </summary>
		private int GetInterstitialAdTimeout(Dictionary<string, object> configForAdPoint) {
			int result = -1;
			
			var adInfo = Sauron.Instance.GetConfig();
			adInfo = adInfo != null ? adInfo.GetChildDictionary("app", "adInfo") : null;
			adInfo = adInfo != null ? adInfo.MergeDictionary(new IDictionary<string, object>[] {configForAdPoint}) : configForAdPoint;
			if (adInfo != null) {
				if (lastInterstitialDisplayedTime == 0) {
					if (GetLastBuildNumber() == 0)
						result = adInfo.Get<int>("firstTimeInterval", -1);
					if (result == -1)
						result = adInfo.Get<int>("startAppTimeInterval", -1);
				}
				if (result == -1)
					result = adInfo.Get<int>("timeInterval", -1);
			}
			
			// Missing, zero or negative intervals fall back to 60 seconds.
			if (result < 1)
				result = 60;
			return result;
		}
		
		public bool ShouldLoadSampleAds() {
			return false;
		}
		
		/// <summary>
		/// Reports only the first Chartboost adapter that answers without throwing. Adapters that
		/// throw are skipped.
		/// </summary>
		public bool IsAnyNetworkHandlingTouches() {
			Dictionary<string, AdAdapter> adapters;
			if (loadedAdapters.TryGetValue("Chartboost", out adapters)) {
				foreach(var adapter in adapters.Values) {
					var cb = adapter as ChartboostInterstitialAdapter;
					if (cb != null)
						try {
							return cb.IsImpressionVisible();
						} catch(Exception) {
						}
				}
			}
			return false;
		}

		/// <summary>
		/// A null callback makes this a no-op. Any earlier pending request for the same ad point is
		/// cancelled with Canceled before the new one replaces it.
		/// </summary>
		public void LoadAndShowIncentivizedInterstitial(string adPoint, Action<IncentivizedAdResult> callback) {
			if (callback == null)
				return;

			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info))
				info.Callback(IncentivizedAdResult.Canceled);

			var newInfo = new IncentivizedAdInfo();
			newInfo.AdPointName = adPoint;
			newInfo.Callback = callback;
			newInfo.Displayed = false;
			incentivizedAdCallbacks[adPoint] = newInfo;

			var admobAdPoint = GetOrCreateInterstitialAdPoint(adPoint, true);
			// If no ad is ready, display waits for AdDidReceiveAd.
			if (admobAdPoint.IsInterstitialAdReady()) {
				newInfo.Displayed = true;
				admobAdPoint.ShowInterstitialAd(null);
			}
		}

		public void CancelLoadAndShowIncentivizedInterstitial(string adPoint) {
			IncentivizedAdInfo info;
			// Once displayed, a request can no longer be cancelled here and waits for the ad's
			// outcome callback.
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info) && !info.Displayed) {
				incentivizedAdCallbacks.Remove(adPoint);
				info.Callback(IncentivizedAdResult.Canceled);
			}
		}

		//Only one concurrent usage per ad point is allowed. 
		private Dictionary<string, IncentivizedAdInfo> incentivizedAdCallbacks 
			= new Dictionary<string,IncentivizedAdInfo>();
		private class IncentivizedAdInfo {
			public string AdPointName;
			public Action<IncentivizedAdResult> Callback;
			public bool Displayed;
		}

		internal void AdDidReceiveAd(AdPoint adPoint) {
			IncentivizedAdInfo info;
			// Marking Displayed first stops a second load event from showing the ad twice.
			if (incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info) && !info.Displayed) {
				info.Displayed = true;
				GetOrCreateInterstitialAdPoint(adPoint.AdPointName, true)
					.ShowInterstitialAd(null);
			}
		}

		internal void AdFailedToLoadAd(AdPoint adPoint) {
			DoIncentivizedAdCallback(adPoint.AdPointName,null,IncentivizedAdResult.ContentUnavailable);
		}

		internal void AdDidHideModal(AdPoint adPoint) {
			DoIncentivizedAdCallback(adPoint.AdPointName,null,IncentivizedAdResult.NotCompleted);
		}
		
		internal void AdDidCompleteIncentivizedAction(AdPoint adPoint) {
			DoIncentivizedAdCallback(adPoint.AdPointName,null,IncentivizedAdResult.Completed);
		}
		
		/// <summary>
		/// Removing the entry before the deferred call means each request's callback fires at most
		/// once. Events for ad points with no pending request are ignored.
		/// </summary>
		private void DoIncentivizedAdCallback(string adPoint, string adType, IncentivizedAdResult result) {
			IncentivizedAdInfo info;
			
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
				incentivizedAdCallbacks.Remove(adPoint);
				ThreadingUtil.Instance.RunLater(() => info.Callback(result), 0f);
			}
		}
	}
}
