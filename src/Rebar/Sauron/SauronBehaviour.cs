/*
 * Sets up analytics and the Sauron service for the current platform, and gives scenes a static
 * hook that can block the back button. DoInitialization first caches the device UID and loads
 * request cookies, then picks the store, Flurry ID and variation ID for the platform, installs an
 * analytics backend, records the Android install referrer, and finally passes the platform's
 * config asset to Sauron.Initialize. The back-button delegate and the referrer helpers are static,
 * so they work without an instance, and the one delegate slot is shared by every scene.
 */
using System;
using Rebar.Analytics;
using Rebar.ProjectBuilder;
using Rebar.Sauron.Util;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	public class SauronBehaviour : MonoBehaviour
	{
		public delegate bool BackPressedInterruptionListener();

		public string encryptionKey;
		public TextAsset defaultAndroidAppConfigFile;
		public TextAsset defaultIOSAppConfigFile;

		public string AppID;
		public string BuildType;
		public bool EnableAndroidAnalytics = true;
		public bool EnableIosAnalytics = true;
		public string AppleID;
		public string FlurryAndroidID;
		public string FlurryIOSID;
		public int AppVariationIDIOS;
		public int AppVariationIDAndroid;
		public bool EditorLogsAnalyticsActions;
		public bool EnableGoogleAnalyticsAndroid;
		public bool EnableGoogleAnalyticsiOS;
		public bool EnableFacebookAnalyticsAndroid;
		public bool EnableFacebookAnalyticsiOS;
		public bool EnableUnityAnalyticsAndroid;
		public bool EnableUnityAnalyticsiOS;

		public string GooglePushRegistrationID;

		[HideInInspector]
		public string ConcreteAdSortingLayer;
		[HideInInspector]
		public int ConcreteAdLayer;

		private static BackPressedInterruptionListener backPressedInterruptor = null;

		/// <summary>
		/// Amazon builds leave flurryID null, so they only get analytics when both AppID and
		/// BuildType are set.
		/// </summary>
		private void DoInitialization ()
		{
			DeviceUID.CacheDeviceUIDNow();
			SauronRequest.LoadCookies();
			
			AppStore store = AppStore.Google;
			string flurryID = null;
			int variationId = 0;
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				store = AppStore.Apple;
				flurryID = FlurryIOSID;
				variationId = AppVariationIDIOS;
			}
			else
			{
				if (UltimaProject.archiveType.ToLower().Equals("amazon"))
					store = AppStore.Amazon;
				else
					flurryID = FlurryAndroidID;
				variationId = AppVariationIDAndroid;
			}
			
			if ((!string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(BuildType)) || !string.IsNullOrEmpty(flurryID))
			{
				bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
				bool googleAnalyticsEnabled = isIOS ? this.EnableGoogleAnalyticsiOS : this.EnableGoogleAnalyticsAndroid;
				bool analyticsEnabled = isIOS ? this.EnableIosAnalytics : this.EnableAndroidAnalytics;
				bool facebookAnalyticsEnabled = isIOS ? this.EnableFacebookAnalyticsiOS : this.EnableFacebookAnalyticsAndroid;
				bool unityAnalyticsEnabled = isIOS ? this.EnableUnityAnalyticsiOS : this.EnableUnityAnalyticsAndroid;

				if (analyticsEnabled)
				{
					// The unchecked cast wraps values above 32767; for example, a variation ID of
					// 40000 becomes -25536.
					Analytics.Analytics.SetAnalytics(new CompoundAnalytics(AppID, BuildType, store, unchecked((short) variationId), flurryID,
						            googleAnalyticsEnabled, facebookAnalyticsEnabled, unityAnalyticsEnabled, EditorLogsAnalyticsActions));
				}
				else
				{
					Analytics.Analytics.SetAnalytics(new LimitedConcreteAnalytics(AppID, BuildType, store, unchecked((short) variationId), EditorLogsAnalyticsActions));
				}

				// This runs only after SetAnalytics, because the referrer is written into the
				// analytics backend that was just installed.
				SubmitReferrerIfNeeded();
			}

			TextAsset appConfig;
			// Only Android uses the Android config, so any other platform, the editor included,
			// gets the iOS config even though the store choice above treats it as Google.
			if (Application.platform == RuntimePlatform.Android)
				appConfig = defaultAndroidAppConfigFile;
			else
				appConfig = defaultIOSAppConfigFile;
				
			if (appConfig != null)
			{
				Sauron.Initialize(encryptionKey, appConfig, AppleID, GooglePushRegistrationID);
			}
			else
			{
				Debug.Log("No config provided. Not initializing Sauron.");
			}
		}

		/// <summary>
		/// With no interruptor set this returns true; otherwise the listener's result decides, and
		/// false means the back press was consumed.
		/// </summary>
		public static bool EscapePressedCanContinue()
		{
			return (backPressedInterruptor == null) || backPressedInterruptor();
		}

		/// <summary>
		/// Assigns the back button override with an interruptor object.
		///   Assign the object to null if you no longer want to have the back button overridden.
		/// 
		///   The Interruptor returns true if we want the app to go back, and false if we are 
		///     interrupting.
		/// 
		/// IMPORTANT:
		///   Make sure you remove this listener if you are changing scenes, otherwise it WILL stick 
		///     around and can and will cause problems!
		/// </summary>
		/// <param name="backButtonOverride">The interruptor.</param>
		public static void AssignBackButtonOverride(BackPressedInterruptionListener backButtonOverride)
		{
			backPressedInterruptor = backButtonOverride;
		}

		private static void SubmitReferrerIfNeeded()
		{
			LogReferrerDebug("In submit if needed");
			if (Application.platform != RuntimePlatform.Android)
				return;
			AndroidJavaClass pluginClass = new AndroidJavaClass("com.valdarel.unityjavabridge.InstallSourceBroadcastReceiver");
			string referrer = pluginClass.CallStatic<string>("consumeAndReturnReferrer");
			// A null referrer means there is nothing to report; an empty one counts as a direct
			// install.
			if (referrer != null)
			{
				LogReferrerDebug("We do have a referrer from java=" + referrer);
				string formattedString;
				if (referrer.Length == 0)
				{
					formattedString = "(direct) / (none)";
				}
				else
				{
					formattedString = GetFormattedReferrerString(referrer);
				}
				Analytics.Analytics.SetUserAppInstanceValue("referrer", formattedString);
				// The raw referrer is stored as fullReferrer only when it has content, so direct
				// installs get just the formatted value.
				if (referrer.Length > 0)
				{
					Analytics.Analytics.SetUserAppInstanceValue("fullReferrer", referrer);
				}
			}
		}

		/// <summary>
		/// When called from another thread, the submission is queued to run on the Unity main
		/// thread instead of running inline.
		/// </summary>
		public static void SubmitReferrerIfRecentlyReceived()
		{
			if (ThreadingUtil.Instance.IsMainThread)
			{
				SubmitReferrerIfNeeded();
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread(() => { SubmitReferrerIfNeeded(); }, 0);
			}
		}

		/// <summary>
		/// Parses the referrer as an ampersand-separated query and returns "source / medium"; for
		/// example, "utm_source=google&amp;utm_medium=cpc" gives "google / cpc" and
		/// "utm_medium=cpc" gives "(no source) / cpc".
		/// </summary>
		private static string GetFormattedReferrerString(string referrer)
		{
			LogReferrerDebug("Get formatted=" + referrer);
			if (string.IsNullOrEmpty(referrer))
			{
				return string.Empty;
			}

			string source = null;
			string medium = null;
			string[] parts = referrer.Split('&');
			for (int i = 0; i < parts.Length; ++i)
			{
				// A part with no '=' gets an empty value, and text after a second '=' is dropped:
				// "a=b=c" yields value "b".
				string[] keyValue = parts[i].Split('=');
				string key = keyValue[0];
				string value = null;
				if (keyValue.Length < 2)
				{
					value = string.Empty;
				}
				else
				{
					value = keyValue[1];
				}

				// Keys are matched exactly and case-sensitively with no URL decoding, and a later
				// duplicate key overwrites an earlier one.
				if (key.Equals("utm_source"))
				{
					source = value;
				}
				else if (key.Equals("utm_medium"))
				{
					medium = value;
				}
			}

			if (source == null)
			{
				source = "(no source)";
			}

			if (medium == null)
			{
				medium = "(no medium)";
			}

			return source + " / " + medium;
		}

		/// <summary>
		/// Nothing is logged unless a cached device UID exists and equals one of the three fixed
		/// IDs below.
		/// </summary>
		public static void LogReferrerDebug(string message)
		{
			DeviceUID cachedUID = DeviceUID.GetCachedDeviceUID();
			if (cachedUID != null && cachedUID.ID != null)
			{
				if (cachedUID.ID.Equals("androidAdID:00000000-0000-4000-8000-000000000001") ||
					cachedUID.ID.Equals("androidAdID:00000000-0000-4000-8000-000000000002") ||
					cachedUID.ID.Equals("androidAdID:00000000-0000-4000-8000-000000000003"))
				{
					Debug.Log("REF DEBUG(UNITY): " + message);
				}
			}
		}
	}
}
