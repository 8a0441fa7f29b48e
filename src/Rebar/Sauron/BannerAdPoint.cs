using System;
using System.Threading;
using System.Collections.Generic;

using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary> A scene-independent banner ad. </summary>
	/// <remarks> This object must be retained by your application project in order to function.
	/// When you request a banner ad, the ad SDK will provide information about that ad including its size, so if you need to
	/// know what size various banner ads will be (in portrait and landscape), do that before you initialize the Ad Manager. </remarks>
	public class BannerAdPoint : AdPoint
	{
		/// <summary>
		/// System.Timers.Timer fires on a thread-pool thread, so its handler must hop to the Unity
		/// main thread before touching ads.
		/// </summary>
		private System.Timers.Timer refreshTimer = new System.Timers.Timer();

		//use visible rather than viewOnScreen directly so that when the app goes into the background we can preserve
		//the user's preference. we use viewOnScreen so that we can do things with the ad when it first becomes
		//visible or hidden. viewOnScreen is visible, but overridden to be False if a modal ad or the pause screen
		//is visible.
		private bool visible;
		/// <summary>
		/// False while any modal ad is showing; it overrides visible without changing the caller's
		/// own setting.
		/// </summary>
		private bool allowViewOnScreen;
		private bool viewOnScreen;
		
		private int adAlignment;
		
		private float refreshInterval;
		private int maxBannerWidth, maxBannerHeight;
		
		/// <summary>
		/// Tracks whether the Elapsed handler is attached, so it is detached before being attached
		/// again and never fires twice.
		/// </summary>
		private bool refreshScheduled;

		/// <summary> Create a new banner ad. </summary>
		internal BannerAdPoint(string adPointName, int maxWidth, int maxHeight) :
			base (adPointName)
		{
			this.allowViewOnScreen = true;
			viewOnScreen = false;
			maxBannerWidth = maxWidth;
			maxBannerHeight = maxHeight;
			
			NotificationCenter.DefaultCenter.AddObserver (new NotificationCenter.NotificationHandler(AnyAdapterWillShowModal), AdAdapter.AdapterWillShowModalNotification);
			NotificationCenter.DefaultCenter.AddObserver (new NotificationCenter.NotificationHandler(AnyAdapterDidHideModal), AdAdapter.AdapterDidHideModalNotification);
		}
		
		/// <summary> Reads the refresh interval from the AdPoint settings once the configuration is complete. </summary>
		protected override void FinishInitWithData (Dictionary<string, object> adPointInfo)
		{
			// Override the default values if they exist in the config dict.
			float loadedRefreshInterval = 60;
			
			if (adPointInfo != null) 
			{
				Dictionary<string, object> settings = adPointInfo.Get<Dictionary<string, object>> ("settings", null);
				if (settings != null)
				{
					object loadedValue;
					// A refreshInterval may be stored as a double or int from JSON, so it is
					// converted rather than cast.
					if (settings != null && settings.TryGetValue ("refreshInterval", out loadedValue))
						loadedRefreshInterval = Convert.ToSingle (loadedValue);
				}
			}
			else
			{
				// Set the default values
				refreshInterval = 60;
			}
			
			// A value of 0 or less turns off automatic refresh in RescheduleRefreshTimer.
			refreshInterval = loadedRefreshInterval;

			// Do the rest from RichObject
			base.FinishInitWithData(adPointInfo);
		}

		/// <summary> Controls the visibility of an ad. </summary>
		/// <remarks> This method allows you to display an ad for as long as you want (until SetViewOnScreen (false) is called)
		/// without it refreshing while you have it visible on the screen. While you're displaying an ad, calling ShowNextBannerAd
		/// will appear to do nothing. You are responsible for calling this method when you put a UI element for an ad on the screen,
		/// to ensure that you don't ever show an ad that never gets hidden. The ad will be hidden and revealed automatically if a
		/// modal ad is shown, or a new ad is loaded (because the old one is hidden before the new one is shown). </remarks>
		public void SetViewOnScreen (bool onScreen)
		{ 
			this.visible = onScreen;
			UpdateViewOnScreen ();
		}
		
		public bool GetViewOnScreen ()
		{
			return visible;
		}
		
		private void RescheduleRefreshTimer ()
		{
		    if (this.refreshScheduled)
		    {
		        // The handler is detached, but the timer is not stopped here.
		        refreshTimer.Elapsed -= HandleRefreshTimerElapsed;
		    }

			if (refreshInterval > 0 && viewOnScreen && allowViewOnScreen)
			{
				Sauron.Instance.LogVerbose ("Scheduling autorefresh in " + refreshInterval + " seconds");
				refreshScheduled = true;
		        // The interval is given in seconds and the timer takes milliseconds, so 60 seconds
		        // becomes 60000.
		        refreshTimer.Interval = refreshInterval * 1000;
		        // The timer fires once; each ready ad calls this again to schedule the next
		        // refresh.
		        refreshTimer.AutoReset = false;
		        refreshTimer.Elapsed += HandleRefreshTimerElapsed;
		        refreshTimer.Start();
			}
		}
		
		private void HandleRefreshTimerElapsed (object sender, System.Timers.ElapsedEventArgs e)
		{
			this.RefreshTimerFired ();
		}
		
		private void UpdateViewOnScreen ()
		{
			bool newValue = (visible && allowViewOnScreen);
			
			// Adapter updates, fresh requests and rescheduling happen only on an actual change, so
			// repeated calls with the same state do nothing.
			if (viewOnScreen != newValue) 
			{
				viewOnScreen = newValue;

				if (currentAdapter != null)
					((BannerAdAdapter)currentAdapter).UpdateViewOnScreen(viewOnScreen);

				// Coming back on screen starts a fresh request right away instead of showing a
				// stale ad.
				if (newValue && currentAdapter != null)
					RequestFreshAd ();

				RescheduleRefreshTimer ();
			}
		}
		
		private void SetViewAllowedOnScreen (bool allow)
		{
			allowViewOnScreen = allow;
			UpdateViewOnScreen ();
		}
		
		private void AnyAdapterWillShowModal (Notification note)
		{
			SetViewAllowedOnScreen (false);
		}
		
		private void AnyAdapterDidHideModal (Notification note)
		{
			SetViewAllowedOnScreen (true);
		}

		private void RefreshTimerFired ()
		{
			Sauron.Instance.LogVerbose ("Refresh timer fired");
			// Runs the request on the main thread because Elapsed is raised on a worker thread.
			ThreadingUtil.Instance.RunOnUnityMainThread(RequestFreshAd, 0);
		}

		internal override void HandleOnApplicationPauseEvent (bool paused)
		{
			if (paused)
			{
				// While paused, the handler is detached so a pending tick cannot trigger a refresh
				// in the background.
				if (refreshScheduled)
				{
					Sauron.Instance.LogVerbose ("Canceling refresh timer.");
					refreshScheduled = false;
		        	refreshTimer.Elapsed -= HandleRefreshTimerElapsed;
				}
			}
			else
			{
				RescheduleRefreshTimer ();
			}

			base.HandleOnApplicationPauseEvent (paused);
		}

		protected override void AdReady (AdAdapter genericAdapter)
		{
			BannerAdAdapter adapter = (BannerAdAdapter)genericAdapter;
			Sauron.Instance.LogVerbose ("Adapter reports banner ad ready: " + adapter);
			// A load reported by some other adapter is ignored, so the ad on screen stays and no
			// impression is logged.
			if (adapter != loadingAdapter)
			{
				Sauron.Instance.LogVerbose ("Current ad refreshed itself while trying to load a different ad. Refreshed ad = " + adapter);
				return; // let the current ad be on the screen, and don't tell the ad nexus about this impression.
			}
			
			if (adapter != currentAdapter)
			{
				// The old ad is unloaded before the new one is installed, so two banners never
				// share the screen.
				if (currentAdapter != null)
					((BannerAdAdapter)currentAdapter).DoUnloadAd ();
				
				adapter.InstallAdToScreen (adAlignment, maxBannerWidth, maxBannerHeight);
			}
			
			base.AdReady (adapter);

			LogEvent (AdAnalytics.AdPointEventTypes.AdDisplayed, adapter.Type);

			// A refresh is scheduled only after an ad is actually shown.
			RescheduleRefreshTimer();
		}

		protected override void TellAdapterToLoad (AdAdapter adapter)
		{
			adapter.EnsureAdLoading (maxBannerWidth, maxBannerHeight);
		}

		protected override void AskAdapaterToLoadFreshAd ()
		{
			((BannerAdAdapter)loadingAdapter).DoLoadFreshBannerAd (maxBannerWidth, maxBannerHeight);
		}
	}
}
