// Stand-in for the AdColony Unity plugin (class AdColony), called by TelratraInitializationScript and,
// through reflection, by AdColonyInterstitialAdapter. Each configured zone reports no fill: Configure
// raises OnAdAvailabilityChange(false, zone) and StatusForZone answers "no fill".
using System;
using System.Collections.Generic;

public static class AdColony
{
	public static Action<bool, string> OnAdAvailabilityChange;
	public static Action OnVideoStarted;
	public static Action<bool> OnVideoFinished;

	private static readonly HashSet<string> zones = new HashSet<string>();

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		foreach (var zone in zoneIds)
		{
			zones.Add(zone);
			if (OnAdAvailabilityChange != null)
				OnAdAvailabilityChange(false, zone);
		}
	}

	public static bool IsVideoAvailable() { return false; }

	public static string StatusForZone(string zoneId) { return zones.Contains(zoneId) ? "no fill" : "invalid"; }

	/// <summary>No video is available, so nothing plays.</summary>
	public static void ShowVideoAd() { }
}
