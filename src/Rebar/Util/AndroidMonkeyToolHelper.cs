using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Contains methods for Monkey Tool check code.
	/// </summary>
	public static class AndroidMonkeyToolHelper
	{
		/// <summary>
		/// Returns true if the QA Monkey is running.
		/// </summary>
		/// <returns><c>true</c>, if user is a monkey <c>false</c> otherwise.</returns>
		public static bool CheckIfUserIsMonkey ()
		{
			// On other platforms this returns false without touching Java. On Android it asks
			// ActivityManager through JNI.
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass activityManagerClass = new AndroidJavaClass ("android.app.ActivityManager");

				//http://developer.android.com/reference/android/app/ActivityManager.html#isUserAMonkey%28%29
				//http://stackoverflow.com/questions/1211177/android-programmatically-detect-a-monkey
				return activityManagerClass.CallStatic<bool> ("isUserAMonkey");
			}
			return false;
		}
	}
}
