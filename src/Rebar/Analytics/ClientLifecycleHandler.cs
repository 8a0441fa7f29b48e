/*
 * Builds the AppInstance that describes the running client (app version, device model, OS version
 * and screen size) and subscribes lifecycle methods to the pause, resume and shutdown events of
 * Aragog.Instance. The version and OS strings can be replaced through PlayerPrefs: a flag key set
 * to "true" makes the matching value key be read instead.
 */
using System;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Analytics
{
    /// <summary>
    /// Handles life cycle interactions on the Unity client specific side.
    /// </summary>
    public class ClientLifecycleHandler : LifecycleHandler
    {
    	public const string TestingOverrideOSPreference = "OSOverride";
        public const string TestingOverrideOSValue = "OSValue";
        public const string TestingOverrideVersionPreference = "VersionOverride";
        public const string TestingOverrideVersionValue = "VersionValue";

        public ClientLifecycleHandler()
        {
        }

        protected override void InitInternal ()
        {
            Aragog.Instance.OnPause += AppPaused;
            Aragog.Instance.OnResume += AppResumed;
            Aragog.Instance.OnShutdown += AppDestroyed;
        }

		public override AppInstance GetCurrentAppInstance()
        {
			// The flag defaults to "false", so the build's version is used unless the flag is
			// exactly "true". If the flag is set but the value key is missing, the version is an
			// empty string.
			string version = PlayerPrefs.GetString(TestingOverrideVersionPreference, "false").Equals("true") ? PlayerPrefs.GetString(TestingOverrideVersionValue) : BuildInfo.VersionNumber;
            long versionCode = AppInstance.EncodeVersion(version);
            
            String deviceName = SystemInfo.deviceModel;
            String osVersion = PlayerPrefs.GetString(TestingOverrideOSPreference, "false").Equals("true") ? PlayerPrefs.GetString(TestingOverrideOSValue) : GetOSVersionName();
            long osVersionCode = AppInstance.EncodeVersion(osVersion);
            int width = Screen.currentResolution.width;
            int height = Screen.currentResolution.height;
            // The window size uses the same screen resolution values as width and height.
            int winWidth = Screen.currentResolution.width;
            int winHeight = Screen.currentResolution.height;
            
            return new AppInstance (versionCode, version, deviceName, osVersionCode, osVersion, width, height, winWidth, winHeight);
        }
		
		/// <summary>
		/// Returns the trailing run of digits and dots. For example, "Android OS 9.1.0" stops at
		/// the space and yields "9.1.0". A string that ends in another character gives "0", and so
		/// does a string made only of digits and dots.
		/// </summary>
		private String GetOSVersionName() {
			String os = SystemInfo.operatingSystem;
			char[] osAsChars = os.ToCharArray(); // Cheaper when string gets too big. Won't have to remake it.
			for (int x = os.Length - 1; x >= 0; x--)
			{
				if (char.IsDigit(osAsChars[x]) || osAsChars[x].Equals('.'))
				{
					continue;
				}

				int preVersion = x+1;
				if (preVersion == os.Length)
				{
					return "0"; //situation where we literally are unable to find the os version.
				}
				else {
					return os.Substring(preVersion);
				}
			}
			return "0";
		}
    }
}
