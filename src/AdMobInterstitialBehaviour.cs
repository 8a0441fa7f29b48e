/*
 * Receives string messages on a Unity object that survives scene loads, and passes each one as an
 * ad unit ID to the AdMobInterstitialManager method with the same name. Only the failure message
 * is split before it is passed on.
 */
using System;
using UnityEngine;

public class AdMobInterstitialBehaviour : MonoBehaviour
{
	void Awake()
	{
		name = "AdMobInterstitialBehaviour";
		DontDestroyOnLoad(gameObject);
	}
	
	void ReceiveAd(string message)
	{
		AdMobInterstitialManager.ReceiveAd(message);
	}
	
	void FailedToReceiveAd(string message)
	{
		// The message must contain '?' and is split at the first one, so "unitA?No fill" becomes
		// "unitA" and "No fill".
		int errorCodeSeparator = message.IndexOf('?');
		string adUnitID = message.Substring(0, errorCodeSeparator);
		string outputError = message.Substring(errorCodeSeparator+1);
		
		AdMobInterstitialManager.FailedToReceiveAd(adUnitID, outputError);
	}
	
	void WillPresentScreen(string message)
	{
		AdMobInterstitialManager.WillPresentScreen(message);
	}
	
	void DidDismissScreen(string message)
	{
		AdMobInterstitialManager.DidDismissScreen(message);
	}
	
	void WillDismissScreen(string message)
	{
		AdMobInterstitialManager.WillDismissScreen(message);
	}
	
	void WillLeaveApplication(string message)
	{
		AdMobInterstitialManager.WillLeaveApplication(message);
	}
}
