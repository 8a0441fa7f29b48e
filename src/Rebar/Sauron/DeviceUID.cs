/*
 * Caches the device identifier, opt-out flag and advertising-ID flag obtained from an Android Java
 * helper class, shared across threads through lockObject. GetCachedDeviceUID fetches directly on
 * the Unity main thread. Other threads queue the fetch there and wait on the monitor until
 * DoGetDeviceIDFromAndroid fills the cache and pulses them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rebar.Util;
using UnityEngine;
namespace Rebar.Sauron
{
public class DeviceUID
{
public bool UsingAdvertisingID{ get; private set; }
public bool OptedOut{ get; private set; }
public string ID{ get; private set; }
private static object lockObject = new object();
private static DeviceUID cachedDeviceUID;
private DeviceUID(bool usingAdvertisingID, bool optedOut, string id)
{
	this.UsingAdvertisingID = usingAdvertisingID;
	this.OptedOut = optedOut;
	this.ID = id;
}
public static void CacheDeviceUIDNow()
{
	lock (lockObject)
	{
		// Clears the cache before asking the Java side to refresh, so the next GetCachedDeviceUID
		// fetches again.
		cachedDeviceUID = null;
		AndroidJavaClass uIDHelperClass = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
		uIDHelperClass.CallStatic("cacheDeviceUIDNow", new object[0]);
	}
}
public static bool HasCachedDeviceUID
{
	get { return cachedDeviceUID != null; }
}
public static DeviceUID GetCachedDeviceUID()
{
	bool notCached;
	bool requestQueued = false;
	lock (lockObject)
	{
		notCached = (cachedDeviceUID == null);
	}
	// Waits in slices of at most one second; Monitor.Wait releases the lock so the main-thread
	// fetch can take it.
	while (notCached)
	{
		if (requestQueued)
		{
			lock (lockObject)
			{
				Monitor.Wait(lockObject, 1000);
				notCached = (cachedDeviceUID == null);
			}
		}
		else
		{
			requestQueued = true;
			if (ThreadingUtil.Instance.IsMainThread)
			{
				DoGetDeviceIDFromAndroid();
				// On the main thread the fetch runs inline and its result is returned without
				// waiting.
				return cachedDeviceUID;
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread(() => DoGetDeviceIDFromAndroid(), 0f);
			}
		}
	}
	return cachedDeviceUID;
}
public static Dictionary<string, string> GetAllDeviceIDs()
{
	using (AndroidJavaClass uIDHelperClass = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
	{
		string[] deviceUIDInfos = uIDHelperClass.CallStatic<string[]>("getAllIDs");
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string info in deviceUIDInfos)
		{
			if (string.IsNullOrEmpty(info))
			{
				continue;
			}
			// Splits on the first colon only: "a:b:c" becomes key "a" and value "b:c"; entries
			// without a colon are skipped, and a repeated key keeps its last value.
			string[] components = info.Split(new char[] { ':' }, 2);
			if (components.Length == 2)
			{
				result[components[0]] = components[1];
			}
		}
		return result;
	}
}
public static string GetAndroidID()
{
	using (AndroidJavaClass uIDHelperClass = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
	{
		return uIDHelperClass.CallStatic<string>("getPersistentID");
	}
}
private static void DoGetDeviceIDFromAndroid()
{
	lock (lockObject)
	{
		AndroidJavaClass uIDHelperClass = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
		AndroidJavaObject deviceUIDInfo = uIDHelperClass.CallStatic<AndroidJavaObject>("getCacheDeviceUIDNow");
		cachedDeviceUID = new DeviceUID(deviceUIDInfo.Call<bool>("getUsingAdvertisingID"), deviceUIDInfo.Call<bool>("getOptedOut"), deviceUIDInfo.Call<string>("getID"));
		Monitor.PulseAll(lockObject);
	}
}
}
}
