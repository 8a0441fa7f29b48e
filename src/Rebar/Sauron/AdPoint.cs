using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Sauron
{
	/// <summary>
	/// Base wrapper for an individual ad point.  Keeps track of things like what ad adapter should be used, ad serving frequency, and ad adapter rollovers.
	/// </summary>
	public abstract class AdPoint
	{
		// Adapter representing the network that's currently
		// being used to serve ads.  This could be null,
		// in which case no ads should be shown.
		protected AdAdapter currentAdapter;

		// The network that is currently being tried to 
		// serve ads.  If this has a "stronger" network than
		// currentAdapter, then we want to check if it has
		// a good ad, and if it does, set currentAdapter to
		// this and set this to null.
		protected AdAdapter loadingAdapter;

		private string		adPointName;
		private List<Dictionary<string, object>> configurations;
		private bool		strictOrdering;
		private List<Dictionary<string, object>> validConfigurations;
		private bool		waitingForRollover;
		private float		lastRolloverDelay;
		private System.Timers.Timer                 rolloverAdsTimer = new System.Timers.Timer();
		private System.Random		random;
		private bool		finishedLoading;

		#region Abstract methods
		/// <summary>
		/// Tells the adapter to load an ad.
		/// </summary>
		protected abstract void TellAdapterToLoad(AdAdapter adapter);
		#endregion

		#region Initialization
		protected AdPoint(string adPointName)
		{
			this.adPointName = adPointName;
			random = new System.Random();
			finishedLoading = false;
			RetryAdsAutomatically = true;


			// The configuration may not be loaded yet. If so, AppConfigRefreshed finishes setup
			// later, once the app config arrives.
			if (Sauron.Instance != null && Sauron.Instance.GetConfig (false) != null) {
				FinishLoading ();
			}
		}
		#endregion

		#region Getters/setters
		public string AdPointName
		{
			get
			{
				return adPointName;
			}
		}

		/// <summary>
		/// indicates whether or not AdPoint should
		/// retry ads automatically.  Setting this to 
		/// true will cause AdPoint to retry ads automatically.
		/// Setting this to false will ensure that ads
		/// are only retried if requested by code.
		/// NOTE: Setting this property to true will trigger
		/// an auto-retry if no current or loading ad exists.
		///	Properties deriving from this class can check
		///	this value if need be, too.
		/// </summary>
		public bool RetryAdsAutomatically
		{
			get;
			set;
		}

		/// <summary> 
		/// Whether the AdPoint should obey strict ordering by default;
		/// this way, if you set strict ordering in Caesar, it will obey it,
		/// but if you don't, this will define what the strict ordering is.
		/// </summary>
		protected virtual bool DefaultStrictOrdering
		{
			get{ return false; }
		}
		#endregion

		private void FinishLoading()
		{
			Dictionary<string, object> app = Sauron.Instance.GetConfig(false);
			if (app == null){
				// Error handled in Sauron.GetConfig
				return;
			}

			// This is set before the lookup. A config that has no entry for this ad point is
			// therefore not looked up again on later refreshes.
			finishedLoading = true;
			Dictionary<string, object> adPoints = app.Get("adPoints", (Dictionary<string, object>)null);
			if (adPoints != null){
				Dictionary<string, object> adPointInfo = adPoints.Get(adPointName, (Dictionary<string, object>)null);
				if (adPointInfo != null){
					FinishInitWithData(adPointInfo);
					return;
				}
			}
			Sauron.Instance.LogVerbose("No configuration found for " + adPointName);
		}

		internal void AppConfigRefreshed()
		{
			if (!finishedLoading){
				FinishLoading();
			}
		}

		protected virtual void FinishInitWithData(Dictionary<string, object> adPointInfo)
		{
			if (adPointInfo == null)
				adPointInfo = new Dictionary<string, object>();

			Dictionary<string, object> confs = adPointInfo.Get("configs", (Dictionary<string, object>) null);
			configurations = ConvertDictionaryToArray(confs);

			// A "strictOrdering" value in the point's settings overrides DefaultStrictOrdering.
			// Without one, the subclass default decides.
			strictOrdering = adPointInfo.GetChildDictionary("settings").Get("strictOrdering", DefaultStrictOrdering);

			// A rollover starts only when no adapter is current or loading. Replacing
			// loadingAdapter mid-load would drop its pending loaded/failed notifications.
			if (currentAdapter == null && loadingAdapter == null && RetryAdsAutomatically){
				Sauron.Instance.LogVerbose("Rolling over ads because a new configuration was loaded.");
				CancelWaitingForRollover();
				ResetValidConfigurations();
				RolloverAds();
			}else if (loadingAdapter != null){
				Sauron.Instance.LogVerbose("Not rolling over ads because unsafe to do so while an adapter is still loading an ad");
			}
		}

		protected void ResetValidConfigurations()
		{
			if (validConfigurations == null){
				validConfigurations = new List<Dictionary<string, object>>();
			}else{
				validConfigurations.Clear();
			}

			if (configurations == null || configurations.Count == 0){
				return;
			}

			// Entries with a frequency of zero or less are never tried. A missing frequency counts
			// as 100.
			validConfigurations.AddRange(configurations.Where (dict => dict.Get<int>("frequency", 100) > 0));
		}

		#region Rollover
		private void RolloverAds()
		{
			if (configurations == null || configurations.Count == 0){
				Sauron.Instance.LogVerbose("Not refreshing ad because no configuration is loaded for "+adPointName);
				if (!RetryAdsAutomatically){
					AdManager.Instance.AdFailedToLoadAd(this);
				}
				return;
			}

			// Unsubscribe before replacing, so a late result from the abandoned adapter is not
			// delivered here.
			bool waitingOnAdapterThatMightCancel = loadingAdapter != null;
			if (waitingOnAdapterThatMightCancel){
				UnsubscribeFromLoadingNotifications(loadingAdapter);
				loadingAdapter = null;
			}

			// NextConfig removes the entry it returns from validConfigurations. Each config is
			// tried at most once per pass until the list is reset.
			Dictionary<string, object> config = NextConfig();  
			if (config == null){
				Sauron.Instance.LogVerbose("Exhausted all available ad networks");

				if (RetryAdsAutomatically){
					RetryRolloverAdsAfterDelay();
				}else{
					AdManager.Instance.AdFailedToLoadAd(this);
				}
				return;
			}

			string type = (string) config["type"];
			Sauron.Instance.LogVerbose("Rollover ads for ad point "+adPointName+". Trying adapter of type: "+type);
			loadingAdapter = AdManager.Instance.GetAdapter(this, type, config);

			if (loadingAdapter == null){
				Sauron.Instance.LogVerbose("Failed to get adapter for type "+type+". Skipping.");
				// The type is dropped from configurations until a new config is loaded. The
				// recursion ends because every call consumes one valid entry.
				configurations.Remove(config);
				RolloverAds();
				return;
			}

			// An adapter can already hold an ad, for example one shared with another point. It is
			// then used without loading.
			if (loadingAdapter.AdReady){
				AdReady(loadingAdapter);
			}else{
				SubscribeToLoadingNotifications(loadingAdapter);
				TellAdapterToLoad(loadingAdapter);
			}
		}

		private Dictionary<string, object> NextConfig()
		{
			if (strictOrdering){
				return NextConfigIgnoringFrequency();
			}else{
				return NextRandomConfigBasedOnFrequency();
			}
		}

		/// <summary>
		/// Weighted pick. For frequencies 100 and 50, the total is 150 and rand falls in [0, 150).
		/// A rand of 120 passes 100, so it picks the second entry.
		/// </summary>
		private Dictionary<string, object> NextRandomConfigBasedOnFrequency()
		{
			if (validConfigurations == null || validConfigurations.Count == 0){
				return null;
			}

			// Take all frequencies and add them together.  This will be the highest possible number,
			// if they all have a relative frequency of 100 EG.
			int maxRandomNumber = 0;
			foreach (Dictionary<string, object> dict in validConfigurations){
				maxRandomNumber += dict.Get("frequency", 100);
			}

			// Generate a random number between 0 and the max
			int rand = random.Next(0, maxRandomNumber);

			// Loop back over the items again, incrementing a new value by the frequency for each.  
			// When that value is greater than the random integer we generated, that is the chosen configuration.
			int currentTotalFrequency = 0;
			Dictionary<string, object> chosenConfig = null;
			foreach (Dictionary<string, object> dict in validConfigurations){
				currentTotalFrequency += dict.Get("frequency", 100);
				if (currentTotalFrequency >= rand){
					chosenConfig = dict;
					break;
				}
			}
			
			// The chosen entry is removed so the fallbacks in this pass do not repeat it.
			validConfigurations.Remove(chosenConfig);
			
			return chosenConfig;
		}

		private Dictionary<string, object> NextConfigIgnoringFrequency()
		{
			if (validConfigurations == null || validConfigurations.Count == 0){
				return null;
			}

			Dictionary<string, object> nextConfig = validConfigurations[0];
			validConfigurations.RemoveAt(0);
			return nextConfig;
		}

		protected virtual void AdReady(AdAdapter adapter)
		{
			// A ready signal from an adapter that is no longer the one loading is ignored.
			if (adapter != loadingAdapter){
				return;
			}

			// A successful load resets the retry backoff, so the next failure waits 10 seconds
			// again.
			lastRolloverDelay = 0.0f;
			// The old current adapter is fully unsubscribed before the switch, so its clicks and
			// hides no longer reach this point.
			UnsubscribeFromAllNotifications(currentAdapter);
			UnsubscribeFromLoadingNotifications(loadingAdapter);
			currentAdapter = adapter;
			SubscribeToUseNotifications(currentAdapter);
			loadingAdapter = null;
			Sauron.Instance.LogVerbose("Ad ready for ad point "+adPointName+". Current adapter type: "+currentAdapter.Type);
				
			AdManager.Instance.AdDidReceiveAd(this);
		}
		#endregion

		protected void RequestFreshAd()
		{
			if (loadingAdapter == null){
				Sauron.Instance.LogVerbose("Scheduling rollover because fresh ad was requested");
				ResetValidConfigurations();
				// The rollover is queued on the Unity main thread rather than run inline.
				ThreadingUtil.Instance.RunOnUnityMainThread(() => RolloverAds(), 0);
			}else{
				Sauron.Instance.LogVerbose("Already refreshing ad! Currently loading adapter = "+loadingAdapter);
			}
		}

		#region Delay Timer
		private void RetryRolloverAdsAfterDelay()
		{
			// Backoff doubles from a 10-second floor up to a 900-second cap: 10, 20, 40, ..., 640,
			// 900, 900.
			float delay = lastRolloverDelay = Math.Min(Math.Max(10, lastRolloverDelay*2), 900);
			if (waitingForRollover){
				CancelWaitingForRollover();
			}

			// Timer intervals are in milliseconds.
			rolloverAdsTimer.Interval = delay*1000;
			// The timer fires once. The next wait is scheduled only after another full pass fails.
			rolloverAdsTimer.AutoReset = false;
			// The handler is added on each schedule and removed when the timer fires or is
			// cancelled, so only one subscription is live.
			rolloverAdsTimer.Elapsed += OnRolloverAdsTimerElapsed;
			rolloverAdsTimer.Start();
			waitingForRollover = true;

			Sauron.Instance.LogVerbose("Waiting "+delay+" seconds before retrying ads.");
		}

		void OnRolloverAdsTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			RolloverAdsDelayTimer();
		}

		private void RolloverAdsDelayTimer()
		{
			rolloverAdsTimer.Elapsed -= OnRolloverAdsTimerElapsed;
			Sauron.Instance.LogVerbose("Rollover delay timer fired");
			// A fresh pass starts with every configuration whose frequency is above zero.
			ResetValidConfigurations();
			waitingForRollover = false;
			// System.Timers fires on a pool thread, so the rollover is handed back to the Unity
			// main thread.
			ThreadingUtil.Instance.RunOnUnityMainThread(() => RolloverAds(), 0);
		}

		private void CancelWaitingForRollover()
		{
			rolloverAdsTimer.Enabled = false;
			rolloverAdsTimer.Elapsed -= OnRolloverAdsTimerElapsed;
			waitingForRollover = false;
		}

		internal virtual void HandleOnApplicationPauseEvent(bool paused)
		{
			if (waitingForRollover && paused){
				Sauron.Instance.LogVerbose("Cancelling roll over waiting timer");
				CancelWaitingForRollover();
				// The flag stays true across the pause, so the resume branch knows a retry is
				// still owed.
				waitingForRollover = true;
			}else if (waitingForRollover && paused == false){
				// 5 doubles to the 10-second floor, so after a resume the retry comes 10 seconds
				// later.
				lastRolloverDelay = 5f;
				RetryRolloverAdsAfterDelay();
			}
		}
		#endregion

		#region Notification Observer Management
		private void UnsubscribeFromLoadingNotifications(AdAdapter adapter)
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterLoadedNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterFailedToLoadNotification, adapter);
		}

		private void SubscribeToLoadingNotifications(AdAdapter adapter)
		{
			NotificationCenter.DefaultCenter.AddObserver(AdapterLoadedAd, AdAdapter.AdapterLoadedNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterFailedToLoadAd, AdAdapter.AdapterFailedToLoadNotification, adapter);
		}

		private void UnsubscribeFromAllNotifications(AdAdapter adapter)
		{
			UnsubscribeFromLoadingNotifications(adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterClickedNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterExpiredNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.IncentivizedActionCompletedNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterWillShowModalNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterDidShowModalNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterWillHideModalNotification, adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, AdAdapter.AdapterDidHideModalNotification, adapter);
		}

		private void SubscribeToUseNotifications(AdAdapter adapter)
		{
			NotificationCenter.DefaultCenter.AddObserver(AdapterAdClicked, AdAdapter.AdapterClickedNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterAdExpired, AdAdapter.AdapterExpiredNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterAdIncentivizedActionCompleted, AdAdapter.IncentivizedActionCompletedNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterWillShowModal, AdAdapter.AdapterWillShowModalNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterDidShowModal, AdAdapter.AdapterDidShowModalNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterWillHideModal, AdAdapter.AdapterWillHideModalNotification, adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterDidHideModal, AdAdapter.AdapterDidHideModalNotification, adapter);
		}
		#endregion

		#region Notification Handlers
		// -------------------- Loading
		private void AdapterLoadedAd(Notification note)
		{
			AdAdapter adapter = (AdAdapter) note.Sender;
			AdReady(adapter);
		}

		private void AdapterFailedToLoadAd(Notification note)
		{
			AdAdapter adapter = (AdAdapter) note.Sender;
			Sauron.Instance.LogVerbose("Scheduling rollover because "+adapter+" failed to load an ad. (Reason: "+note.UserInfo.Get<object>("FailureReason", "Not specified")+")");

			Dictionary<string, object> failedConfiguration = null;
			
			IDictionary<string, object> userInfo = note.UserInfo;
			// The config is removed only when the adapter asks not to be retried and it is still
			// the one loading.
			if (adapter == loadingAdapter && userInfo != null && (bool) userInfo[AdAdapter.DontRetryKey]){
				failedConfiguration = ConfigForAdapter(adapter);
			}

			if (failedConfiguration != null){
				configurations.Remove(failedConfiguration);
				validConfigurations.Remove(failedConfiguration);
			}
			// A rollover is scheduled whether or not the config was removed.
			ThreadingUtil.Instance.RunOnUnityMainThread( () => RolloverAds(), 0);
		}

		// -------------------- Use
		protected virtual void AdapterAdClicked(Notification note)
		{
			LogEvent(AdAnalytics.AdPointEventTypes.AdClicked, currentAdapter.Type);
		}

		private void AdapterAdExpired(Notification note)
		{
			// Intentionally left blank
		}

		protected virtual void AdapterAdIncentivizedActionCompleted(Notification note)
		{
			AdManager.Instance.AdDidCompleteIncentivizedAction(this);
		}

		protected virtual void AdapterWillShowModal(Notification note)
		{
			//Nothing by default
		}

		protected virtual void AdapterDidShowModal(Notification note)
		{
			//Nothing by default
		}

		protected virtual void AdapterWillHideModal(Notification note)
		{
			//Nothing by default
		}

		protected virtual void AdapterDidHideModal(Notification note)
		{
			AdManager.Instance.AdDidHideModal(this);
		}
		#endregion
		protected virtual void AskAdapaterToLoadFreshAd()
		{
		}

		#region Helper Methods
		private List<Dictionary<string, object>> ConvertDictionaryToArray(Dictionary<string, object> dictionary)
		{
			var list = new List<Dictionary<string, object>>();

			if (dictionary != null){
				foreach (var item in dictionary){
					Dictionary<string, object> config = (Dictionary<string, object>) item.Value;
					// The dictionary key is written into the config itself as CSDatabaseID, which
					// LogEvent reports to analytics.
					config.Put("CSDatabaseID", item.Key);
					list.Add(config);
				}
			}
			return list;
		}

		/// <summary>
		/// Based on an adapter, return the config used to create it.
		/// Returns null if the config couldn't be found.
		/// </summary>
		private Dictionary<string, object> ConfigForAdapter(AdAdapter adapter)
		{
			foreach (Dictionary<string, object> config in configurations){
				// The match is by type only. When several configs share a type, the first one is
				// returned.
				if (config["type"].Equals(adapter.Type)){
					return config;
				}
			}

			return null;
		}

		protected void LogEvent(AdAnalytics.AdPointEventTypes eventType, string adapterType)
		{
			string adType = "Custom";
			if (this is InterstitialAdPoint){
				adType = "Interstitial";
			}

			// The event uses the first config whose type matches. If none matches, nothing is
			// logged.
			foreach (Dictionary<string, object> dictionary in configurations){
				if (dictionary.Get("type", string.Empty).Equals(adapterType)){
					switch (eventType){
						case AdAnalytics.AdPointEventTypes.AdClicked:
						{
							AnalyticsEvents.AdClicked(adapterType, adType, dictionary.Get("CSDatabaseID", 0), adPointName);
							break;
						}
						case AdAnalytics.AdPointEventTypes.AdDisplayed:
						{
							AnalyticsEvents.AdDisplayed(adapterType, adType, dictionary.Get("CSDatabaseID", 0), adPointName);
							break;
						}
						case AdAnalytics.AdPointEventTypes.AdNotDisplayed:
						{
							AnalyticsEvents.AdNotDisplayed(adapterType, adType, dictionary.Get("CSDatabaseID", 0), adPointName);
							break;
						}
					}
					break;
				}
			}
		}
		#endregion
	}
}
