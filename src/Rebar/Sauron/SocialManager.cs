using Rebar.Util;
#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif

namespace Rebar.Sauron
{
    public class SocialManager
    {
        private SocialManager()
        {
               
        }
        
        public static SocialManager Instance {get; private set;}

        internal static void Initialize()
        {
            Instance = new SocialManager();
        }
    }
}
