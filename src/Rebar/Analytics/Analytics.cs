using Rebar.Analytics;
using Rebar.Util;

namespace Rebar.Analytics
{
	public abstract class Analytics
	{
		/// <summary>
		/// Current instance of the implementation of the abstract class
		/// </summary>
		private static Analytics instance;
		
		/// <summary>
		/// if FastStart is being used, we need to track it so that it is updated when official init occurs
		/// </summary>
		private static FastStartAnalytics fastStartAnalytics = null;

		/// <summary>
		/// Reports Uninitialized until some instance exists; this does not create the fast-start
		/// placeholder.
		/// </summary>
		public static State GetState()
		{
			if(instance == null)
				return State.Uninitialized;
			return instance.GetStateI();
		}

		public enum State
		{
			Uninitialized,
			Stopped,
			Running,
			Paused,
		}

		/// <summary>
		/// Log the specified event with the specified parameters.
		/// </summary>
		/// <param name="eventMetadata">Event metadata.</param>
		/// <param name="parameters">Parameters.</param>
		public abstract void LogEventI(EventMetadata eventMetadata, params object[] parameters);
		
		public abstract void SetVariableI(long variableID, string variableName, int value, int reasonCode = 0);

		/// <summary>The form the generated AnalyticsVariables calls, with unsigned variable IDs.</summary>
		public void SetVariableI(ulong variableID, string variableName, int value, int reasonCode = 0)
		{
			SetVariableI((long)variableID, variableName, value, reasonCode);
		}
		
		public abstract void ChangeVariableI(long variableID, string variableName, int changeAmount, int reasonCode = 0);
		
		public abstract void SetUserAppInstanceValueI(string name, string value);
		
		public abstract void SetAppConfigI(long appConfigID);

		/// <summary>
		/// Gets the state of the Analytics object.
		/// </summary>
		/// <returns>The state.</returns>
		public abstract State GetStateI();

		/// <summary>
		/// This is an abstract class so we don't want this to be instantiated
		/// </summary>
		protected Analytics(){}
		
		private static object analyticsLock = new object();
		
		/// <summary>
		/// Set the analytics used by the rest of the app.  Must be called at app startup.
		/// </summary>
		/// <param name="analytics">Analytics.</param>
		public static void SetAnalytics(Analytics analytics)
		{
			// A real implementation replaces only null or the fast-start placeholder; any later
			// call is ignored once a real one is set.
			lock(analyticsLock)
			{
				if(instance != null && !(instance is FastStartAnalytics))
					return;
				instance = analytics;
				if(fastStartAnalytics != null)
				{
					// Events queued by the placeholder before startup are sent again now that the
					// real implementation is in place.
					fastStartAnalytics.ResendQueuedEvent();
					fastStartAnalytics = null; //Don't need this now that the real analytics has been set
				}
			}
		}

		/// <summary>
		/// Gets the analytics singleton through this kinda-static abstract base class.
		/// Fast start analytics object only gets grabbed when GetAnalytics is called, triggering construction
		/// and thus grabbing the fast start analytics singleton instance
		/// </summary>
		/// <returns>The analytics.</returns>
		public static Analytics GetAnalytics()
		{
			lock(analyticsLock)
			{
				// Calling this before SetAnalytics installs a FastStartAnalytics placeholder,
				// which queues events until the real instance arrives.
				if(Analytics.instance == null)
				{
					Analytics.fastStartAnalytics = new FastStartAnalytics();
					Analytics.instance = Analytics.fastStartAnalytics;
				}
				return Analytics.instance;
			}
		}

		/// <summary>
		/// Set a variable associated with the app install, but do it with a string value
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		internal static void SetUserAppInstanceValue(string name, string value)
		{
			Analytics.GetAnalytics().SetUserAppInstanceValueI(name, value);
		}

		internal static void TestingSetReferrerString(string referrerValue)
		{
			Analytics.SetUserAppInstanceValue("referrer", referrerValue);
		}

		/// <summary>
		/// Sets the app config.
		/// </summary>
		/// <param name="appConfigID">App config ID.</param>
		public static void SetAppConfig(long appConfigID)
		{
			Analytics.GetAnalytics().SetAppConfigI(appConfigID);
		}

		#region Deliberatley Ugly Analytics Code

		/// <summary>
		/// Logs the transaction.
		/// </summary>
		/// <param name="purchase">Purchase.</param>
		/// <param name="price">Price.</param>
		/// <param name="currency">Currency.</param>
		public virtual void LogTransactionI(IAPPurchase purchase, string price, string currency){}
		#endregion
	}
}
