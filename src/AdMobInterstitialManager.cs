/*
 * Keeps one Android plugin object and one listener for each ad unit ID, and turns plugin callbacks
 * that arrive through AdMobInterstitialBehaviour into calls on that unit's listener.
 * ConfigureAdMobAd must run for an ID before LoadAd or ShowAd. Both index the dictionary directly
 * and throw KeyNotFoundException for an ID that was never configured.
 */
using System.Collections.Generic;

using Rebar.Util;

public static class AdMobInterstitialManager
{
	/// <summary>
	/// Runs once, before the class is first used, so the callback object already exists by the time
	/// any plugin object is created.
	/// </summary>
	static AdMobInterstitialManager()
	{
		listeners = new Dictionary<string, Rebar.Sauron.AdMobInterstitialListener>();
		admobAndroidObjects = new Dictionary<string, UnityEngine.AndroidJavaObject>();
		UnityEngine.GameObject notificationListener = new UnityEngine.GameObject("AdMobInterstitialBehaviour");
		notificationListener.AddComponent<AdMobInterstitialBehaviour>();
	}

	/// <summary> Saves a reference to the managed interstitial object. </summary>
	
	public static void ConfigureAdMobAd(string adUnitID, Rebar.Sauron.AdMobInterstitialListener listener)
	{
		listeners.Put(adUnitID, listener);
		
		// Each ID gets its own Java object, which is stored first and then initialised with that
		// ID.
		UnityEngine.AndroidJavaObject admobPlugin = new UnityEngine.AndroidJavaObject("com.valdarel.unityjavabridge.AdMobInterstitialAndroid");
		admobAndroidObjects.Put(adUnitID, admobPlugin);
		admobPlugin.Call("init",adUnitID);
	}
	
	/// <summary> Starts loading the ad. </summary>
	public static void LoadAd(string adUnitID)
	{
		UnityEngine.AndroidJavaObject admobPlugin = admobAndroidObjects[adUnitID];
		admobPlugin.Call("loadAd");
	}
	
	/// <summary> Shows the ad. </summary>
	public static void ShowAd(string adUnitID)
	{
		UnityEngine.AndroidJavaObject admobPlugin = admobAndroidObjects[adUnitID];
		admobPlugin.Call("showCachedAd");
	}
	
	public static void ReceiveAd (string adUnitID)
	{
		// The indexer throws for an ID that was never configured. The null check only skips a
		// listener that was registered as null.
		Rebar.Sauron.AdMobInterstitialListener listener = listeners[adUnitID];
		if (listener != null)
			listener.ReceivedAd();
	}
	
	public static void FailedToReceiveAd (string adUnitID, string errorMessage)
	{
		Rebar.Sauron.AdMobInterstitialListener listener = listeners[adUnitID];
		if (listener != null)
			listener.FailedToReceiveAd(errorMessage);
	}
	
	public static void WillPresentScreen (string adUnitID)
	{
		Rebar.Sauron.AdMobInterstitialListener listener = listeners[adUnitID];
		if (listener != null)
			listener.WillPresentScreen();
	}
	
	public static void DidDismissScreen (string adUnitID)
	{
		Rebar.Sauron.AdMobInterstitialListener listener = listeners[adUnitID];
		if (listener != null)
			listener.DidDismissScreen();
	}
	
	public static void WillDismissScreen (string adUnitID)
	{
		Rebar.Sauron.AdMobInterstitialListener listener = listeners[adUnitID];
		if (listener != null)
			listener.WillDismissScreen();
	}
	
	public static void WillLeaveApplication (string adUnitID)
	{
		Rebar.Sauron.AdMobInterstitialListener listener = listeners[adUnitID];
		if (listener != null)
			listener.WillLeaveApplication();
	}
	
	/// <summary>
	/// Both dictionaries are keyed by ad unit ID and are filled together in ConfigureAdMobAd.
	/// </summary>
	private static Dictionary<string, Rebar.Sauron.AdMobInterstitialListener> listeners;
	private static Dictionary<string, UnityEngine.AndroidJavaObject> admobAndroidObjects;
}
