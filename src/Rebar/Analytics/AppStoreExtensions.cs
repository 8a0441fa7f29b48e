/*
 * Maps store enum values to lowercase store names and opens an app's store page through the Unity
 * URL opener.
 */
using UnityEngine;
using Rebar.Sauron;

namespace Rebar.Analytics {
	public static class AppStoreExtensions {

		public static string GetStoreName (this AppStore store)
		{
			switch (store) {
			case AppStore.Google:
				return "google";
			case AppStore.Amazon:
				return "amazon";
			case AppStore.Generic:
				return "generic";
			case AppStore.Fuhu:
				return "fuhu";
			case AppStore.Apple:
				return "apple";
			default:
				return null;
			}
		}

		public static void OpenStore (this AppStore store, string identifier = null)
		{	
			string	url = null;

			// An empty identifier counts as missing, so each store's built-in fallback is used.
			if (string.IsNullOrEmpty (identifier))
				identifier = null;

			switch (store) {
			case AppStore.Google:
				url = "market://details?id=" + (identifier ?? "com.example.game");
				break;
			case AppStore.Amazon:
				url = "http://www.amazon.com/gp/mas/dl/android?p=" + (identifier ?? "com.example.game");
				break;
			case AppStore.Apple:
				url = "http://itunes.apple.com/us/app/id" + (identifier ?? (Sauron.Sauron.Instance.AppleID)) + "?mt=8";
				break;
			// Stores without a case leave url null, and nothing is opened.
			default:
				break;
			}

			if (url != null)
				Application.OpenURL (url);
		}
	}
}
