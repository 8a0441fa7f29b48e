using Rebar.Sauron;
using UnityEngine;

/// <summary>
/// Starts the game's ads once the save game and sales are set up: the ad manager comes with
/// Sauron, and the interstitial shown between games starts loading so it is ready when a game
/// ends. Without Sauron there are no ads and ad requests end unfilled.
/// </summary>
public static class SmartAdManager
{
	public const string BetweenGamesAdPoint = "betweenGames";

	public static void InitSmartAdManager()
	{
		if (Sauron.Instance == null || AdManager.Instance == null) {
			Debug.Log("Sauron is not initialized; no ads are loaded.");
			return;
		}
		AdManager.Instance.EnsureInterstitialLoading(BetweenGamesAdPoint);
	}
}
