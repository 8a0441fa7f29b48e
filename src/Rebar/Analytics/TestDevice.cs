/*
 * Fetches a test-device flag once from an Android Java helper class and caches it in static fields
 * guarded by one lock. IsTestDevice blocks its caller until the value is cached. Each call posts
 * the fetch at most once, to the Unity main thread or directly when already on it, and then waits
 * on the lock, which the fetch pulses when done.
 */
using UnityEngine;
using Rebar.Util;

namespace Rebar.Analytics
{
    public class TestDevice
    {
        private static bool cachedTestDeviceValue;
        private static bool hasCachedTestDevice;
        private static object lockObject = new object();


        public static bool IsTestDevice()
        {
            bool loop;
            bool didPost = false;


            lock (lockObject)
            {
                loop = !hasCachedTestDevice;
            }

            while (loop)
            {
               

                if (!didPost)
                {
                    didPost = true;
                    if (ThreadingUtil.Instance.IsMainThread)
                        DoGetTestDeviceFromAndroid();
                    else
                        ThreadingUtil.Instance.RunOnUnityMainThread(delegate
                        {
                            DoGetTestDeviceFromAndroid();
                        });

                }

                lock (lockObject)
                {
                    // Wait releases the lock while waiting and returns on PulseAll or after 1000
                    // ms. The flag is then checked again, and the loop never posts a second time.
                    System.Threading.Monitor.Wait(lockObject, 1000);
                    loop = !hasCachedTestDevice;
                }
            }

            return cachedTestDeviceValue;
        }

        private static void DoGetTestDeviceFromAndroid()
        {
            lock (lockObject)
            {
                AndroidJavaClass JavaNativeExtensionsClass = new AndroidJavaClass("com.valdarel.unityjavabridge.TestDeviceHelper");
                cachedTestDeviceValue = JavaNativeExtensionsClass.CallStatic<bool>("isTestDevice");

                // Set before PulseAll, so every woken waiter sees the cached value.
                hasCachedTestDevice = true;

                System.Threading.Monitor.PulseAll(lockObject);
            }

        }
    }
}
