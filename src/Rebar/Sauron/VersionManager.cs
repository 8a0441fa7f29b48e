/*
 * Shows an update dialog once, when the remote configuration marks the running app version as
 * expired. Initialize creates the single instance and subscribes it to the configuration-loaded
 * notification. The first notification unsubscribes the handler, reads the "expired" dictionary
 * and, if it is present, builds the title, message and button labels through GetLocalizedString
 * before showing a native dialog. A critical entry gives a single update button that opens a URL
 * or the store and then quits the app; a non-critical entry also offers a continue button.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rebar.Analytics;
using UI = UnityEngine.UI;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>A handler for flagging invalid app versions</summary>
	public class VersionManager
	{
		private VersionManager()
		{
		}
		
		private static VersionManager Instance { get; set; }
		
		internal static void Initialize()
		{
			Instance = new VersionManager();
			// The static Instance keeps the manager alive until the notification arrives and
			// ConfigurationLoaded clears it.
			NotificationCenter.DefaultCenter.AddObserver(Instance.ConfigurationLoaded, Sauron.ConfigurationLoadedNotification);
		}
		
		private void ConfigurationLoaded(Notification note)
		{
			// okay, this is annoying because we don't cache the value of the expired key, and we want to use the same copy of the configuration that we see an "expired" key in, so until one of them changes, we need to do it all in one shot
			NotificationCenter.DefaultCenter.RemoveObserver(this);
			// The expired entry is read from this same configuration copy in the same call that
			// shows the dialog.
			Dictionary<string, object> configDict = Sauron.Instance.GetConfig(false);
			Dictionary<string, object> dict = configDict.Get("expired", (Dictionary<string, object>)null);
			if (dict != null)
				FailVersionCheck(dict);
			// The observer was removed above, so the check runs only once per Initialize call.
			Instance = null;
		}
		
		private void FailVersionCheck(Dictionary<string, object> dict)
		{
			bool critical = dict.Get("critical", false);
			
			// The message may be a plain string or a dictionary of per-language strings; any other
			// value gives null and falls through to a generated message.
			string message = GetLocalizedString(dict.Get("message", (object)null), null);
			if (message == null)
			{
				// When no name is available, the generic phrase "this application" takes its place
				// in the message.
				string appName = GetAppName();
				if (appName == null)
					appName = "this application";
                    
                if (critical) {
					message = "There is an important update available for " + appName + ". You need to update now.";
                }
                else
                {
                    message = "There is an update available for " + appName + ".";
                }
			}
			
			string defaultTitle = null;
			if (critical)
				defaultTitle = "Update Required";
			else
				defaultTitle = "Update Available";
			string title = GetLocalizedString(dict.Get("title", (object)null), defaultTitle);
			
			string updateButtonTitle = GetLocalizedString(dict.Get("buttonTitle", (object)null), "Install Update Now");
			
			string cancelButtonTitle = "Continue";
			// A critical dialog has no cancel button, so the cancel title is only looked up for
			// non-critical entries.
			if (!critical)
				cancelButtonTitle = GetLocalizedString(dict.Get("cancelTitle", (object)null), "Continue");
			
			string urlString = GetLocalizedString(dict.Get("url", (object)null), null);
			
			// The argument is the index of the pressed button. Index 1 is the second button, which
			// exists only in the non-critical dialog. Any other index is treated as the update
			// button.
			Action<int> block = (i) => {
				if (i == 1)
					return; // "Continue" button
				
				// the "update" button
				if (urlString != null)
                {
                    // A configured URL takes precedence over opening the app's store page.
                    Application.OpenURL(urlString);    
                }
                else
                {
                    ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store.OpenStore();
                }
				
				// Quitting is scheduled through RunLater with zero delay instead of being called
				// inline after the URL or store request.
				if (critical)
					ThreadingUtil.Instance.RunLater(() => { Application.Quit(); }, 0);
			};
			
			if (critical)
				NativeDialog.Show(title, message, new string[]{updateButtonTitle}, block);
			else
				NativeDialog.Show(title, message, new string[]{updateButtonTitle, cancelButtonTitle}, block);
		}
		
		private string GetAppName()
		{
			return null;
		}
		
		/// <summary>
		/// Lookup order for, e.g., language "fr" and region "CA": "fr_ca", then "fr", then "en",
		/// then defaultValue. A null value, a number or a dictionary without any of these keys
		/// returns defaultValue.
		/// </summary>
		private string GetLocalizedString(object value, string defaultValue)
		{
			if (value is string)
				return (string)value;
			
			if (value is Dictionary<string, object>)
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)value;
				
				// Both parts are lowercased, so the keys in the configuration must be lowercase
				// too.
				string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant(); // two-letter, lowercase
				string region = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant(); // two-letter, lowercase
				string languageRegion = lang + "_" + region;
				
				string regionText = dict.Get(languageRegion, (string)null);
				if (regionText != null)
					return regionText;
				
				string languageText = dict.Get(lang, (string)null);
				if (languageText != null)
					return languageText;
				
				string englishText = dict.Get("en", (string)null);
				if (englishText != null)
					return englishText;
			}
			
			return defaultValue;
		}
	}
}
