/*
 * Adapts the Analytics base class to UnityEngine.Analytics. The constructor sets a static
 * sessionStarted flag without any Unity call, and it sets the user ID from the cached device UID.
 * Events and transactions are sent only while the flag is set. Nothing in this class clears it, so
 * after the first instance exists every call goes through and GetStateI reports Running. Logging
 * overrides build object dictionaries and pass them to DoLogEvent.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using Rebar.Util;

namespace Rebar.Analytics
{
	public class UnityAnalyticsAdapter : Analytics
	{
		private static bool sessionStarted;
		public UnityAnalyticsAdapter()
		{

			EnsureSessionStarted();
			// The device UID is read on every construction, not only for the first instance.
			UnityEngine.Analytics.Analytics.SetUserId(Rebar.Sauron.DeviceUID.GetCachedDeviceUID().ID);
		}

		static object lockObject = new object();

		private void EnsureSessionStarted(){
			lock(lockObject){
				if(sessionStarted){
					return;
				}
				sessionStarted = true;
			}

			
		}

		//Send the custom event to Unity Analytics
		private void DoLogEvent(string eventName, Dictionary<string, object> parameters)
		{

			if(sessionStarted){
				UnityEngine.Analytics.Analytics.CustomEvent(eventName, parameters);	
			}


		}


		public override void LogTransactionI (IAPPurchase purchase, string price, string currency)
		{
			// The price is parsed with the currency style of the current culture, and this happens
			// before the session check. For example, "$1.99" under an en-US culture gives 1.99,
			// and a string that cannot be parsed throws even when no session is running.
			decimal priceDecimal = decimal.Parse(price, NumberStyles.Currency);
			if(sessionStarted){
				// GoogleOriginalJSON and GoogleSignature are filled only when the purchase was
				// built from a GooglePurchase; otherwise both are null here.
				UnityEngine.Analytics.Analytics.Transaction(purchase.ProductID, priceDecimal, currency, purchase.GoogleOriginalJSON, purchase.GoogleSignature);	
			}


		}



		public override void LogEventI (EventMetadata eventMetadata, object[] parameters)
		{
			Dictionary<string, object> p = new Dictionary<string, object>();
			for(int i = 0; i < parameters.Length; i++){
				object value = parameters[i];
				// A null parameter is recorded as the string "null".
				if(value == null) {
					if(parameters[i] != null) {
						value = parameters[i];
					} else {
						value = "null";
					}
					
				}
				p.Put(eventMetadata.ParameterNames[i], value);
			}

			if(eventMetadata.EventID != 237) { //we need to remove this event from the plugin until we're ready to launch
				DoLogEvent(eventMetadata.EventName, p);
			}
			
		}



		public override void SetVariableI (long variableID, string variableName, int value, int reasonCode = 0)
		{
			// The number is sent as a string, not as a numeric value.
			DoLogEvent("Set Variable - " + variableName, new Dictionary<string, object>(){{"value", value.ToString ()}});
		}
		
		public override void ChangeVariableI (long variableID, string variableName, int changeAmount, int reasonCode = 0)
		{
			DoLogEvent("Change Variable - " + variableName, new Dictionary<string, object>(){{"change amount", changeAmount.ToString ()}});
		}

		
		public override void SetUserAppInstanceValueI (string name, string value)
		{
			DoLogEvent("Set User App Instance - " + name, new Dictionary<string, object>(){{"value", value}});
		}
		
		public override void SetAppConfigI (long appConfigID)
		{
			DoLogEvent("App Config Downloaded", new Dictionary<string, object>(){{"App Config ID", appConfigID.ToString()}});
		}
		
		public override State GetStateI ()
		{
			if(!sessionStarted){
				return State.Stopped;
			}else if(sessionStarted){
				return State.Running;
			}else{
				return State.Paused;
			}
			
			
			
			
			
		}
		
	}
}
