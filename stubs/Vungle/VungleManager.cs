// Stand-in for the Vungle Unity plugin's VungleManager, reached by VungleInterstitialAdapter through
// reflection. No ad is ever cached: ConfigureVungle ends in OnAdUnavailableEvent("No fill").
using System;

public static class VungleManager
{
	public static event Action CachedAdAvailableEvent;
	public static event Action WillShowAdEvent;
	public static event Action<bool> WillCloseAdWithViewInfoEvent;
	public static event Action WillCloseProductSheetEvent;
	public static event Action<string> OnAdUnavailableEvent;

	public static void ConfigureVungle(string appId)
	{
		var e = OnAdUnavailableEvent;
		if (e != null)
			e("No fill");
	}

	public static bool IsAdCached() { return false; }

	/// <summary>No ad is cached, so nothing is shown.</summary>
	public static void ShowInterstitial() { }
}
