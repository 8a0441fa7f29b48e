// Stand-in for the InMobi Android plugin (InMobiAndroid, InMobiAndroidManager, IMErrorCode), called by
// src/InMobiAdManager.cs. Loading an interstitial ends in onInterstitialFailedEvent(NO_FILL).
using System;
using System.Collections.Generic;

public enum IMErrorCode { NO_FILL }

public static class InMobiAndroidManager
{
	public static event Action onInterstitialLoadedEvent;
	public static event Action<IMErrorCode> onInterstitialFailedEvent;
	public static event Action onShowInterstitialScreenEvent;
	public static event Action onDismissInterstitialScreenEvent;
	public static event Action<Dictionary<string, object>> onInterstitialInteractionEvent;

	internal static void InterstitialFailed(IMErrorCode error)
	{
		var e = onInterstitialFailedEvent;
		if (e != null)
			e(error);
	}
}

public static class InMobiAndroid
{
	public static void init(string appId) { }

	public static void loadInterstitial(string appId)
	{
		InMobiAndroidManager.InterstitialFailed(IMErrorCode.NO_FILL);
	}

	/// <summary>Nothing is loaded, so nothing is shown.</summary>
	public static void showInterstitial() { }
}
