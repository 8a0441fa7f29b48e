/*
 * Forwards analytics calls to a Java class through Unity's Android bridge. The static constructor
 * binds that class once. OnStartSession calls its "init" and then "onStartSession" with the same
 * ID. OnEvent copies a string dictionary into a java.util.HashMap on the Unity main thread and
 * then calls "onEvent". OnEndSession calls "onEndSession" on the calling thread.
 */
using System;
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public static class FlurryManager {
	
	static AndroidJavaClass flurryAndroidClass; 

	static FlurryManager() {
		flurryAndroidClass = new AndroidJavaClass("com.valdarel.unityjavabridge.FlurryAndroid");
		
	}

	
	
	public static void OnStartSession (string flurryID) {
		flurryAndroidClass.CallStatic("init", flurryID);
		flurryAndroidClass.CallStatic("onStartSession", flurryID);
	}
	
	public static void OnEndSession () {
		flurryAndroidClass.CallStatic("onEndSession");
	}
	
	public static void OnEvent (string eventName, Dictionary<string, string> parameters) {

		ThreadingUtil.Instance.RunOnUnityMainThread(delegate() {


		AndroidJavaObject hashMap = new AndroidJavaObject("java.util.HashMap");
		IntPtr putMethodID = AndroidJNIHelper.GetMethodID(hashMap.GetRawClass(),"put","(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
		
		// One argument array is reused for every put, with key and value overwritten on each pass.
		object[] putArgs = new object[2];
		
		// A null dictionary still sends the event, with an empty HashMap.
		if(parameters != null){

			foreach(string key in parameters.Keys){
				AndroidJavaObject androidKey = new AndroidJavaObject("java.lang.String",key);
				AndroidJavaObject androidVal = new AndroidJavaObject("java.lang.String",parameters[key]);
				putArgs[0] = androidKey;
				putArgs[1] = androidVal;
		
				AndroidJNI.CallObjectMethod(hashMap.GetRawObject(),putMethodID,AndroidJNIHelper.CreateJNIArgArray(putArgs));
			}
		}

		flurryAndroidClass.CallStatic("onEvent", eventName, hashMap);

		}, 0);
	}
}
