/*
 * Caches a device identifier record read from an Android Java helper through Unity's
 * AndroidJavaClass bridge, with one static lock guarding the cache. CacheDeviceUIDNow empties the
 * cache and asks the Java side to recompute. GetCachedDeviceUID blocks its caller: it requests a
 * single read on Unity's main thread, then waits on the lock's monitor until the cache is filled.
 * DoGetDeviceIDFromAndroid builds the record from the Java values and wakes every waiter.
 */
using Rebar.Util;
using UnityEngine;
using System.Threading;
namespace Rebar.Analytics
{
    public class DeviceUID
    {
        public bool UsingAdvertisingID { get; private set;}
        public bool OptedOut { get; private set; }
        public string ID { get; private set; }

        /// <summary>
        /// Private, so instances come only from the Java helper's values in
        /// DoGetDeviceIDFromAndroid.
        /// </summary>
        private DeviceUID(bool usingAdvertisingID, bool optedOut, string id)
        {
            UsingAdvertisingID = usingAdvertisingID;
            OptedOut = optedOut;
            ID = id;
        }


		private static DeviceUID cachedDeviceUID;
        /// <summary>
        /// Serves both as the mutual-exclusion lock and as the monitor for Monitor.Wait and
        /// Monitor.PulseAll.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Syncronously gets the DeviceUID, nulling out the cache first so it recalculates.
        /// </summary>
        public static void CacheDeviceUIDNow()
        {
            lock(lockObject)
            {
                // Clearing the cache under the lock makes concurrent GetCachedDeviceUID callers
                // wait until DoGetDeviceIDFromAndroid fills it again; this method does not fill it
                // itself.
                cachedDeviceUID = null;
                AndroidJavaClass deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
                deviceUIDHelper.CallStatic("cacheDeviceUIDNow");
            }
        }

		/// <summary>
		/// Syncronously gets cached DeviceUID, waiting on the calc if it has not finished, but calling asyncronously.
		/// </summary>
		public static DeviceUID GetCachedDeviceUID()
		{
			bool isNull;
			bool calledAndroid = false;
			lock(lockObject) {
				isNull = (cachedDeviceUID == null);
			}
			while(isNull)
			{
				if (!calledAndroid)
				{
					calledAndroid = true;
					// On the main thread the read runs inline, so the cache is already set before
					// the first wait; from any other thread it is queued through
					// RunOnUnityMainThread.
					if (ThreadingUtil.Instance.IsMainThread)
					{
						DoGetDeviceIDFromAndroid();	
					}
					else 
					{
						ThreadingUtil.Instance.RunOnUnityMainThread(() => { DoGetDeviceIDFromAndroid(); }, 0); 
					}
				}

				//Sleep on this thread.
				lock (lockObject)
				{
					// Wait returns on a pulse or after one second, so the loop re-checks the cache
					// at least once a second even if a pulse came before this thread started
					// waiting.
					Monitor.Wait(lockObject, 1000);
					isNull = (cachedDeviceUID == null);
				}
			}
			return cachedDeviceUID;
		}


		private static void DoGetDeviceIDFromAndroid()
		{
			lock(lockObject) 
			{
				AndroidJavaClass deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
				AndroidJavaObject deviceUIDHelperValues = deviceUIDHelper.CallStatic<AndroidJavaObject>("getCacheDeviceUIDNow");
				cachedDeviceUID = new DeviceUID(deviceUIDHelperValues.Call<bool>("getUsingAdvertisingID"), deviceUIDHelperValues.Call<bool>("getOptedOut"), deviceUIDHelperValues.Call<string>("getID"));

				// Wakes every thread blocked in GetCachedDeviceUID so each one re-reads the
				// now-filled cache.
				Monitor.PulseAll(lockObject);
			}
		}
    }
}
