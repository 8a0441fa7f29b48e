/*
 * Passes CrashHandler.Init the iOS app ID on iPhone players and the Android app ID on every other
 * platform.
 */
using Rebar.Util;

namespace Rebar.Util
{
    public class CrashHandlerInit : UnityEngine.MonoBehaviour
    {
        public string AndroidAppID;
        public string IOSAppID;

        private void DoInitialization()
        {
            CrashHandler.Init(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ? IOSAppID : AndroidAppID);
        }
    }
}
