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
            gameObject.SetActive(!DisableForAndroid);
        }
    }
}
