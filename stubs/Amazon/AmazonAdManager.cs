// Stand-in for the Amazon Mobile Ads plugin's AmazonAdManager, reached by AmazonInterstitialAdapter
// through reflection. It calls the listener's methods by name, as the plugin does; loading an
// interstitial ends in InterstitialFailedToLoadAd("No fill").
using System.Collections.Generic;

public static class AmazonAdManager
{
	private static readonly List<object> listeners = new List<object>();

	public static void Init(string appId) { }

	public static void AddListeners(object listener) { listeners.Add(listener); }

	public static void LoadInterstitialAd()
	{
		foreach (var listener in listeners.ToArray())
		{
			var method = listener.GetType().GetMethod("InterstitialFailedToLoadAd");
			if (method != null)
				method.Invoke(listener, new object[] { "No fill" });
		}
	}

	/// <summary>Nothing is loaded, so nothing is shown.</summary>
	public static void ShowInterstitialAd() { }
}
