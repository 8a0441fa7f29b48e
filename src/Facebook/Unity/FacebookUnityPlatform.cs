/*
 * Platforms the Facebook Unity layer distinguishes; Unknown is zero and so the default value.
 */
namespace Facebook.Unity
{
    public enum FacebookUnityPlatform
    {
        Unknown,
        // Mobile
        Android,
        IOS,
        // Canvas
        WebGL,
        // Other
        WebPlayer
    }
}
