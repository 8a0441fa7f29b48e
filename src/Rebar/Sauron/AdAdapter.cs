using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Sauron
{
	/// <summary>
	/// An Sauron.AdAdapter provides interfaces for serving an ad.  Ad networks do this in different ways, so
	/// to provide a consistent way of serving ads across different ad networks, Sauron uses AdAdapter
	/// for each supported ad network, which abstracts away implementation details so that all ad
	/// networks function identically from the client's perspective.  Although each ad adapter differs
	/// in implementation, all ad adapters have some commonalities.  In particular, every ad adapter
	/// has three distinct events (LoadedAd, FailedToLoadAd, and ExpiredAd), which are handled by
	/// Sauron.AdPoint when it is determining when to use this adapter versus requesting another.
	/// </summary>
	public abstract class AdAdapter
	{
		// ---------------------------------- NOTIFICATIONS
		public const string AdapterLoadedNotification					= "AdapterLoadedNotification";
		public const string AdapterFailedToLoadNotification				= "AdapterFailedToLoadNotification";
		public const string AdapterClickedNotification					= "AdapterClickedNotification";
		public const string AdapterExpiredNotification					= "AdapterExpiredNotification";
		public const string IncentivizedActionCompletedNotification		= "IncentivizedActionCompletedNotification";
		public const string AdapterWillShowModalNotification			= "AdapterWillShowModalNotification";
		public const string AdapterDidShowModalNotification				= "AdapterDidShowModalNotification";
		public const string AdapterWillHideModalNotification			= "AdapterWillHideModalNotification";
		public const string AdapterDidHideModalNotification				= "AdapterDidHideModalNotification";

		/// <summary> Certain advertising networks (Such as Heyzap) know when the user had completed an incentivized event,
		/// and we need him to not receive the reward twice when we return to unity.
		/// </summary>
		public const string NonManagedIncentivizedActionCompleteNotification = "NonManagedIncentivisedActionComplete";

		#region Notification User Info Keys
		public const string DontRetryKey = "DontRetry";
		public const string FailureReasonKey = "FailureReason";
		#endregion

		#region Abstract Methods & Properties
		public abstract string Type { get; }
		public abstract AnalyticsAdCategory CurrentAdCategory { get; }

		#endregion

		private int loadChecks;

		protected bool notified = false;

		private System.Timers.Timer loadAdTimer;

		#region Initialization
		protected AdAdapter(Dictionary<string, object> configuration)
		{
		}
		#endregion

		#region Getters
		/// <summary>
		/// Indicates that the adapter is currently loading an ad,
		/// and no other ad can be loaded by this adapter until the
		/// current ad loading is finished.
		/// </summary>
		internal bool AdLoading
		{
			get;
			private set;
		}

		/// <summary>
		/// Whether or not the ad network is currently serving
		/// an ad to this client.
		/// </summary>
		public bool AdReady
		{
			get;
			protected set;
		}

		#endregion

		#region Event Handlers
		// This ad adapter alerts the ad point that it loaded an ad successfully.
		// Notification: AdapterLoadedNotification
		protected virtual void LoadedAd()
		{
			AdReady = true;
			AdLoading = false;
			NotificationCenter.DefaultCenter.PostNotification(AdapterLoadedNotification, this);
		}

		// Used by subclasses to indicate that they failed to load an ad.
		// Notification: AdapterFailedToLoadNotification
		protected void FailedToLoadAd(object error, bool dontRetry, AdAnalytics.AdapterEventTypes type)
		{
			// The state is cleared before posting, so listeners see the adapter idle and can ask
			// it to load again.
			AdLoading = false;
			AdReady = false;

			var dictionary = new Dictionary<string, object>();
			// The DontRetry entry is always present, so readers of this notification can index it
			// directly.
			dictionary.Put(DontRetryKey, dontRetry);
			if (error != null){
				dictionary.Put(FailureReasonKey, error);
			}

			NotificationCenter.DefaultCenter.PostNotification(AdapterFailedToLoadNotification, this, dictionary);
		}

		// Used by subclasses to indicate that a user clicked the current ad.
		// Notification: AdapterClickedNotification
		protected void AdClicked()
		{
			NotificationCenter.DefaultCenter.PostNotification(AdapterClickedNotification, this);
		}

		// Used by subclasses to indicate that the ad has expired.
		// Notification: AdapterExpiredNotification
		protected void AdExpired()
		{
			AdReady = false;
			NotificationCenter.DefaultCenter.PostNotification(AdapterExpiredNotification, this);
		}

		/// <summary>
		/// Used by subclasses to indicate that the user has finished performing a task, indicated
		/// at the ad, that the partner has indicated will reward the user with something.
		/// Notification: IncentivizedActionCompletedNotification
		/// </summary>
		protected void IncentivizedActionCompleted()
		{
			NotificationCenter.DefaultCenter.PostNotification(IncentivizedActionCompletedNotification, this);
		}

		/// <summary>
		/// Used by subclasses to indicate that they are displaying a modally presented view.  
		/// Notification: AdapterWillShowModalNotification
		/// </summary>
		protected virtual void WillShowModalView()
		{
			NotificationCenter.DefaultCenter.PostNotification(AdapterWillShowModalNotification, this);
		}

		/// <summary>
		/// Used by subclasses to indicate that they have displayed a modally presented view.  
		/// Notification: AdapterDidShowModalNotification
		/// </summary>
		protected virtual void DidShowModalView()
		{
			NotificationCenter.DefaultCenter.PostNotification(AdapterDidShowModalNotification, this);
		}

		/// <summary>
		/// Used by subclasses to indicate that they are dismissing a modally presented view.  
		/// Notification: AdapterWillHideModalNotification
		/// </summary>
		protected virtual void WillHideModalView()
		{
			NotificationCenter.DefaultCenter.PostNotification(AdapterWillHideModalNotification, this);
		}

		/// <summary>
		/// Used by subclasses to indicate that they have dismissed a modally presented view.  
		/// Notification: AdapterDidHideModalNotification
		/// </summary>
		protected virtual void DidHideModalView()
		{
			NotificationCenter.DefaultCenter.PostNotification(AdapterDidHideModalNotification, this);
		}
		#endregion

		/// <summary>
		///  Something that asks this ad adapter to load an ad, 
		/// if it's not already loading or ready.  In practice, it
		/// is used to allow an adapter to be used for miscellaneous
		/// purposes that are not tied to a particular ad point.
		/// </summary>
		internal void EnsureAdLoading(int maxBannerWidth, int maxBannerHeight)
		{	
			// This does nothing if a load is in progress or an ad is already held.
			if (!AdLoading && !AdReady){
				AdLoading = true;

				try{
					if (this is InterstitialAdAdapter){
						((InterstitialAdAdapter)this).LoadAd();
					}
				}catch(Exception exc){
					Sauron.Instance.LogVerbose ("Exception thrown while trying to load ad "+Type+". "+exc);
					// A throwing LoadAd is reported as an ordinary failure that may be retried, so
					// the ad point rolls over instead of stalling.
					FailedToLoadAd(exc, false, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
				}
			}
		}

		/// <summary>
		/// Called by the AdPoint to determine if the device must have network connection in order for this AdAdapter to supply an ad.
		/// If this function returns False, the AdPoint won't destroy and re-request ads when the user goes offline.
		/// </summary>
		public virtual bool RequiresNetworkConnection()
		{ 
			return true;
		}

		public virtual bool ShouldLogAdNotFilled()
		{
			return true;
		}

		protected void BeginListeningForAdsLoading(float secondsBetweenChecks)
		{
			// Resets the check counter and the notified flag for a new load. Any earlier timer is
			// stopped first.
			loadChecks = 0;
			notified = false;
			if (loadAdTimer != null){
				loadAdTimer.Stop();
			}
			loadAdTimer = new System.Timers.Timer();
			RunNextLoadAdTimer(secondsBetweenChecks);
		}

		private void RunNextLoadAdTimer(float secondsBetweenChecks)
		{
			loadAdTimer.Interval = secondsBetweenChecks*1000;
			loadAdTimer.AutoReset = false;
			loadAdTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) => {
				if (ShouldContinueChecking()){
					// This handler stays on its timer, so the next check only restarts it
					((System.Timers.Timer)sender).Start();
				}
			};
			loadAdTimer.Start();
		}

		private bool ShouldContinueChecking()
		{
			if (notified){
				return false;
			}
			// A load fails after 20 checks. At 1 second per check, as the callers use, that means 20 seconds.
			if (++loadChecks >= 20){
				// notified stops further checks, so the timeout failure is posted only once per
				// load.
				notified = true;			
				loadChecks = 0;
				FailedToLoadAd("Failed to load an ad in a timely manner.", false, AdAnalytics.AdapterEventTypes.AdAdditionalFail);
					return false;
			}
			return true;
		}
	}

}
