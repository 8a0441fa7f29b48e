// Stand-in for the Chartboost Unity plugin (ChartboostSDK.Chartboost), reached by
// ChartboostInterstitialAdapter through reflection. Caching an interstitial ends in
// didFailToLoadInterstitial with error 6 (no ad found); nothing is cached or shown.
using System;

namespace ChartboostSDK
{
	public static class Chartboost
	{
		/// <summary>Chartboost's error code for "no ad found".</summary>
		private const int NoAdFound = 6;

		public static event Action<string, int> didFailToLoadInterstitial;
		public static event Action<string> didDismissInterstitial;
		public static event Action<string> didCloseInterstitial;
		public static event Action<string> didClickInterstitial;
		public static event Action<string> didCacheInterstitial;
		public static event Action<string> didDisplayInterstitial;

		public static void DoInitLikeValdaRelWantsToDo(string appId, string appSignature) { }

		public static bool hasInterstitial(string location) { return false; }

		public static void cacheInterstitial(string location)
		{
			var e = didFailToLoadInterstitial;
			if (e != null)
				e(location, NoAdFound);
		}

		/// <summary>Nothing is cached, so nothing is shown.</summary>
		public static void showInterstitial(string location) { }

		public static bool isImpressionVisible() { return false; }

		/// <summary>The native Chartboost app is not in use, so the back press is the game's.</summary>
		public static bool EscapePressedIsChartboostUsing() { return false; }
	}
}
