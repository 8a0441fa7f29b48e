// Stand-in for the Tapjoy SDK for Unity (namespace TapjoyUnity: Tapjoy, TJPlacement). The SDK counts as
// connected, but no content is available: a placement request ends in OnRequestSuccess with
// IsContentAvailable() false, so nothing is shown and no view opens.
using System;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static event Action<int> OnViewWillOpen;
		public static event Action<int> OnViewDidOpen;
		public static event Action<int> OnViewDidClose;
		public static event Action OnVideoComplete;

		/// <summary>The SDK connects itself at start; there is just nothing to serve.</summary>
		public static bool IsConnected { get { return true; } }

		public static void ShowOffers()
		{
			UnityEngine.Debug.Log("Tapjoy: no offers available");
		}
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnRequestSuccess;
		public static event Action<TJPlacement, string> OnRequestFailure;
		public static event Action<TJPlacement> OnContentReady;
		public static event Action<TJPlacement> OnContentShow;
		public static event Action<TJPlacement> OnContentDismiss;

		private TJPlacement() { }

		public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(); }

		public void RequestContent()
		{
			var e = OnRequestSuccess;
			if (e != null)
				e(this);
		}

		public bool IsContentAvailable() { return false; }

		/// <summary>No content was delivered, so there is nothing to show.</summary>
		public void ShowContent() { }
	}
}
