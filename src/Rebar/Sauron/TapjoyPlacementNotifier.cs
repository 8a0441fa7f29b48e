/*
 * Relays Tapjoy's static TJPlacement events to NotificationCenter under the names defined below.
 * Each notification is sent with the placement as its sender. A single instance subscribes in its
 * private constructor, which runs when the static Instance field is initialised. After that, every
 * placement event is broadcast whether or not anyone listens.
 */
using System.Collections.Generic;
using Rebar.Util;
using TapjoyUnity;

namespace Rebar.Sauron
{
	public class TapjoyPlacementNotifier
	{
		/// <summary>
		/// Because the constructor is private, this field holds the only instance, so each
		/// TJPlacement event is subscribed once.
		/// </summary>
		public static readonly TapjoyPlacementNotifier Instance = new TapjoyPlacementNotifier ();

		private TapjoyPlacementNotifier ()
		{
			TJPlacement.OnContentDismiss += HandleContentDismiss;
			TJPlacement.OnContentReady += HandleContentReady;
			TJPlacement.OnContentShow += HandleContentShow;
			TJPlacement.OnRequestFailure += HandleRequestFailure;
			TJPlacement.OnRequestSuccess += HandleRequestSuccess;
		}

		private void HandleContentDismiss (TJPlacement placement)
		{
            NotificationCenter.DefaultCenter.PostNotification (ContentDismissed, placement);
		}
		
		private void HandleContentReady (TJPlacement placement)
		{
            NotificationCenter.DefaultCenter.PostNotification (ContentReady, placement);
		}

		private void HandleContentShow (TJPlacement placement)
		{
            NotificationCenter.DefaultCenter.PostNotification (ContentShown, placement);
		}

		private void HandleRequestFailure (TJPlacement placement, string error)
		{
            var userInfo = new Dictionary<string, object> ();
			// Listeners find the failure text in userInfo under ErrorKey.
			userInfo [ErrorKey] = error;
            
			NotificationCenter.DefaultCenter.PostNotification (RequestFailed, placement, userInfo);
		}
		
		private void HandleRequestSuccess (TJPlacement placement)
		{
            NotificationCenter.DefaultCenter.PostNotification (RequestSucceeded, placement);
		}

		#region Public Notifications

		public const string ContentDismissed = "TapjoyPlacementNotifierContentDismissed";
		public const string ContentReady = "TapjoyPlacementNotifierContentReady";
		public const string ContentShown = "TapjoyPlacementNotifierContentShown";
		public const string RequestFailed = "TapjoyPlacementNotifierRequestFailed";
		public const string ErrorKey = "error";
		public const string RequestSucceeded = "TapjoyPlacementNotifierRequestSucceeded";
				
		#endregion

		#region Public Methods

		/// <summary>
		/// The body is empty. Calling it through Instance makes sure the static field, and with it
		/// the event subscriptions, exist before any placement is requested.
		/// </summary>
		public void EnsureInitialized ()
		{
		}

		#endregion
	}
}
