/*
 * Finds the app's persistent data directory and caches it in a static field. It tries Unity's
 * Application.persistentDataPath first. If that is empty, it asks the current Android activity for
 * a file path and keeps only the directory part. If that also fails, it uses a fixed files
 * directory. The last step never leaves the value empty, so after the first read the getter
 * returns the cached value without doing the lookups again.
 */
using System.IO;

using UnityEngine;

namespace Rebar.Util
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Cache for the getter. It is null until the first read and holds a non-empty path after
        /// that.
        /// </summary>
        private static string path;

        public static string PersistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(path))
                {
                    path = Application.persistentDataPath;
                    //in some cases, perhaps very obscure ones, the path is empty
                    if (string.IsNullOrEmpty(path))
                    {
                        //first try to get it from the activity
                        try
                        {
                            using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                            {
                                if (unity != null)
                                {
                                    using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
                                    {
                                        if (activity != null)
                                        {
                                            // The file name is only a placeholder. Just the
                                            // returned path is read, and Path.GetDirectoryName
                                            // removes the name so the activity's files directory
                                            // is left.
                                            using (AndroidJavaObject file = activity.Call<AndroidJavaObject>("getFileStreamPath", "placeholderfile"))
                                            {
                                                if (file != null)
                                                {
                                                    string absolutePath = file.Call<string>("getAbsolutePath");
                                                    if (absolutePath != null)
                                                    {
                                                        path = Path.GetDirectoryName(absolutePath);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Any exception from the Java bridge calls is logged and swallowed.
                            // This lets the getter still reach the fixed fallback below.
                            Debug.LogError("Exception getting path: " + e + ". Will use final backup method.");
                        }
                    }

                    // Reached when neither Unity nor the activity gave a non-empty path.
                    if (string.IsNullOrEmpty(path))
                    {
                        //fall back to the package's files directory
                        path = "/data/data/com.valdarel.telratra/files";
                    }
                }

                return path;
            }
        }
    }
}
