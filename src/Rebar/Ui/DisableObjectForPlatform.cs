using UnityEngine;

namespace Rebar.Ui
{
    public class DisableObjectForPlatform : MonoBehaviour
    {
        public bool DisableForAndroid;
        public bool DisableForiOS;
        public bool DisableForOther;

        void Awake()
        {
#if UNITY_ANDROID
            gameObject.SetActive(!DisableForAndroid);
#elif UNITY_IOS
            gameObject.SetActive(!DisableForiOS);
#else
            gameObject.SetActive(!DisableForOther);
#endif
        }
    }
}
