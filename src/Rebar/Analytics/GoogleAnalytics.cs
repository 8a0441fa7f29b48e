/*
 * Adapts the Analytics base class to GoogleAnalyticsV4. A static sessionStarted flag, changed only
 * under lockObject, makes starting and stopping idempotent across instances. The constructor
 * starts a session, restarts it on each Aragog resume and stops it on shutdown. Every logging
 * override builds a string dictionary and passes it to DoLogEvent. DoLogEvent runs on the Unity
 * main thread, turns scene and view events into screen views, splits the name into category and
 * action, and sends one event per parameter.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

using UnityEngine;
using Rebar.Sauron;

namespace Rebar.Analytics
{
	public class GoogleAnalytics : Analytics
	{
		/// <summary>
		/// Static, so one flag covers every instance, and GetStateI reports it directly.
		/// </summary>
		private static bool sessionStarted;
		public GoogleAnalytics ()
		{
			EnsureSessionStarted();
			Aragog.Instance.OnResume += EnsureSessionStarted;

			Aragog.Instance.OnShutdown += HandleOnApplicationQuitEvent;
			
		}

		static object lockObject = new object();


		private void HandleOnApplicationQuitEvent(){

			Debug.Log("Application quit");

			lock(lockObject){
				// Quitting twice, or quitting before any start, stops the session only once.
				if(!sessionStarted){
					return;
				}
				sessionStarted = false;
				GoogleAnalyticsV4.instance.StopSession(); //This is no guarantee that the session will be uploaded

			}



		}
		
		private void EnsureSessionStarted(){
			Debug.Log("ensureing session started");
			lock(lockObject){
				if(sessionStarted){
					return;
				}
				sessionStarted = true;
				GoogleAnalyticsV4.instance.StartSession();
				
			}

			
		}
		
		//Send the custom event to google
		private void DoLogEvent(string eventName, Dictionary<string, string> eventParameters)
		{
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate() {
				Debug.Log("logging event");
				if(eventParameters != null){
					// if this is a scene or view change event then we need to change the screenName in google analytics
					if(eventName.Equals("Scene Shown") && eventParameters.Get("sceneName", null) != null){
						GoogleAnalyticsV4.instance.LogScreen(eventParameters.Get("sceneName", null));
					}else if(eventName.Equals("View Shown") && eventParameters.Get("view", null) != null){
						GoogleAnalyticsV4.instance.LogScreen(eventParameters.Get("view", null));
					}



				}




				// The name is split at the first " - " only. For example, "Set Variable - gold"
				// gives category "Set Variable" and action "gold", and "A - B - C" gives "A" and
				// "B - C". A name without the separator is filed under "Uncategorized".
				string[] nameParts = eventName.Split(new string[] { " - " }, 2, StringSplitOptions.None);
				string category;
				string action;

				if(nameParts.Length == 1) {
					category = "Uncategorized";
					action = eventName;
				} else {
					category = nameParts[0];
					action = nameParts[1];
				}



				// we can not send parameters so we send each as a new event
				if(eventParameters == null || eventParameters.Count == 0){
					
					// With no parameters, a single event is sent with a null label and value 0.
					GoogleAnalyticsV4.instance.LogEvent(category, action, null, 0);
				}else{
					foreach(string key in eventParameters.Keys){
						long value;

						// A value that is not a whole number leaves value at 0, so the key is
						// still sent with 0. For example, "12" sends 12, while "abc" or "1.5"
						// sends 0.
						long.TryParse(eventParameters[key], out value);

						GoogleAnalyticsV4.instance.LogEvent(category, action, key, value);
					}
				}
			}, 0);
		}
		
		
		public override void LogEventI (EventMetadata eventMetadata, object[] parameters)
		{
			Dictionary<string, string> p = new Dictionary<string, string>();
			// Parameters are matched to ParameterNames by position, and any value that is not a
			// string is converted with ToString.
			for(int i = 0; i < parameters.Length; i++){
				string value = parameters[i] as string;
				if(value == null) {
					value = parameters[i].ToString();
				}
				p.Put(eventMetadata.ParameterNames[i], value);
			}
			
			DoLogEvent(eventMetadata.EventName, p);
		}


		
		public override void SetVariableI (long variableID, string variableName, int value, int reasonCode = 0)
		{
			// The " - " in the name makes category "Set Variable" and action the variable name,
			// and the number then arrives as the event value under label "value".
			DoLogEvent("Set Variable - " + variableName, new Dictionary<string, string>(){{"value", value.ToString ()}});
		}
		
		public override void ChangeVariableI (long variableID, string variableName, int changeAmount, int reasonCode = 0)
		{
			DoLogEvent("Change Variable - " + variableName, new Dictionary<string, string>(){{"change amount", changeAmount.ToString ()}});
		}
		
		public override void SetUserAppInstanceValueI (string name, string value)
		{
			DoLogEvent("Set User App Instance - " + name, new Dictionary<string, string>(){{"value", value}});
		}
		
		public override void SetAppConfigI (long appConfigID)
		{
			DoLogEvent("App Config Downloaded", new Dictionary<string, string>(){{"App Config ID", appConfigID.ToString()}});
		}
		
		public override State GetStateI ()
		{
			if(!sessionStarted){
				return State.Stopped;
			}else{
				return State.Running;
			}



			
			
			
			
		}
	}
	
	

	
}
