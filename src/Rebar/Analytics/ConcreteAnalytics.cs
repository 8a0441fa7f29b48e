using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Analytics
{
    /// <summary>
    /// This is the implementation of the Analytics API. This is the part of the package we talk to for
    /// all tracking.
    /// </summary>
    public class ConcreteAnalytics : Analytics
    {
        public const string SessionControlResponseNotification = "SessionControlResponseNotification";

        public const string ErrorKey = "ErrorKey";
        public const string UserIDKey = "UserIDKey";
        public const string AppInstanceIDKey = "AppInstanceIDKey";
        public const string AppConfigKey = "AppConfigKey";
        public const string AnalyticsUnavailableKey = "AnalyticsUnavailableKey";
        public const string SNSResultKey = "SNSResultKey";

        public const string TimestampSource = "analytics";

        private static ConcreteAnalytics instance;

        private AppInstanceManager appInstanceManager;
        private SessionManager sessionManager;

        private AnalyticsClient client;

        private AnalyticsQueue queue;
        private AnalyticsTimer timer;
        
        private LifecycleHandler lifecycleHandler;

        private State state;


        /// <summary>
        /// Initializes a new instance of the <see cref="ConcreteAnalytics"/> class.
        /// These are staged so that if there is a critical error, we don't get secondary errors when other
        /// parts of the code reference the error. Even when critical errors happen, we want the library
        /// to try and set up as much as possible so that you are able to query data from the server.
        /// </summary>
        /// <param name='appID'>
        /// The packageName for android, bundle ID for ios, something else for other platforms.
        /// We may want to confirm that we don't use our own app ids.
        /// </param>
        public ConcreteAnalytics(string appID, string buildType, AppStore store, short appVariationID, Dictionary<string, string> customParameters, LifecycleHandler lifecycleHandler, bool editorLogsAnalyticsActions)
        {
            // The static instance is set first so the static helpers work while the rest of
            // construction runs.
            instance = this;
            appInstanceManager = new AppInstanceManager(appID, buildType, store, appVariationID, lifecycleHandler);
            RequestParameters.Instance.SetParameters(customParameters);
            client = new AnalyticsClient(editorLogsAnalyticsActions);

            queue = new AnalyticsQueue();
            // The queue is loaded before the session manager is built, so sessions see the saved
            // batches.
            queue.LoadFromFile();
            
            sessionManager = new SessionManager(queue);
            timer = new AnalyticsTimer(client, queue);
            this.lifecycleHandler = lifecycleHandler;
            sessionManager.AppCreated ();
            // The lifecycle hooks are attached only after the session manager has marked the app
            // as created.
            this.lifecycleHandler.Init(this);
            queue.Start();
            timer.Start();

            state = Analytics.State.Running;

            // A stored timer override from PlayerPrefs is applied only when it is positive.
            int secondsIfStored = PlayerPrefs.GetInt("testingSetTimerSeconds");
            if (secondsIfStored > 0)
            {
                TestingSetTimerSeconds(secondsIfStored);
            }
        }

		public ConcreteAnalytics(string appID, string buildType, AppStore store, short appVariationID, Dictionary<string, string> customParameters, bool editorLogsAnalyticsActions)
            :this(appID, buildType, store, appVariationID, customParameters, new ClientLifecycleHandler(), editorLogsAnalyticsActions)
		{
		}

        public ConcreteAnalytics(string appID, string buildType, AppStore store, short appVariationID, bool editorLogsAnalyticsActions)
            :this(appID, buildType, store, appVariationID, null, new ClientLifecycleHandler(), editorLogsAnalyticsActions)
        {
        }


        //Used for official testing, is private so if users make their own edits they are not necessarily supported.
        private ConcreteAnalytics(string appID, string buildType, LifecycleHandler lifecycleHandler, bool useTimer, AnalyticsQueue premadeQueue,
            AnalyticsClient premadeClient, AnalyticsTimer premadeTimer)
        {
            instance = this;
            appInstanceManager = new AppInstanceManager(appID, buildType, AppStore.Generic, 124, lifecycleHandler);
            if (premadeClient == null)
            {
                client = new AnalyticsClient(true); //This code path shouldn't be hit for android users.
            }
            else
            {
                client = premadeClient;
            }
            queue = new AnalyticsQueue();
            queue.LoadFromFile();                        
            sessionManager = new SessionManager(queue);
            if (premadeTimer == null)
            {
                timer = new AnalyticsTimer(client, queue);
            }
            else
            {
                timer = premadeTimer;
            }


            this.lifecycleHandler = lifecycleHandler;
            sessionManager.AppCreated ();
            
            // The premade queue replaces the loaded one only after the session manager was built
            // from the loaded queue.
            if (premadeQueue != null)
            {
                queue = premadeQueue;
            }
            this.lifecycleHandler.Init(this);
            queue.Start();
            
            if (useTimer)
            {
                timer.Start();
            }

            state = Analytics.State.Running;
        }


		/// <summary>
		/// These event names are queued with notify set.
		/// </summary>
		private static readonly string[] importantEvents = {"Ad Clicked", "Rate Prompt Completed", "Offer Completed", "In App Purchase Completed", "App Hacked", "Currency Differed"};

        /// <summary>
        /// Pause the package.
        /// </summary>
        public void Pause()
        {
            // The state is changed before the workers stop, while Resume restarts them before
            // setting Running.
            state = Analytics.State.Paused;
            queue.Stop();
            timer.Stop();
        }

        /// <summary>
        /// Resume the package.
        /// </summary>
        public void Resume()
        {
            queue.Start();
            timer.Start();
            state = Analytics.State.Running;
        }

        /// <summary>
        /// Shutdown the package.
        /// </summary>
        public void Shutdown()
        {
            state = Analytics.State.Stopped;
            queue.Stop();
            timer.Stop();
        }

        public static long GetLatestSessionID()
        {
            // Returns 0 when there is no instance, no session manager or no current session.
            return instance != null ? instance.sessionManager != null ? instance.sessionManager.GetCurrentSession() != null ? instance.sessionManager.GetCurrentSession().AppSessionID : 0 : 0 : 0;
        }

        /// <summary>
        /// This function is always called through the event generator class, so we don't need to check
        /// eventID > 0.
        /// </summary>
        public override void LogEventI (EventMetadata eventMetadata, object[] parameters)
        {
            QueueAction(new EventAction(eventMetadata.EventID, eventMetadata.ParameterTypes, parameters, GetAppInstanceManager().GetCurrentAppInstance()), importantEvents.Contains(eventMetadata.EventName));
        }
        
        public override void SetVariableI (long variableID, string variableName, int value, int reasonCode = 0)
        {
            QueueAction(new SetVariableAction(variableID, value, reasonCode, GetAppInstanceManager().GetCurrentAppInstance()), false);
        }

        public override void ChangeVariableI (long variableID, string variableName, int changeAmount, int reasonCode = 0)
        {
            QueueAction(new ChangeVariableAction(variableID, changeAmount, reasonCode, GetAppInstanceManager().GetCurrentAppInstance()), false);
        }
        
        public override void SetUserAppInstanceValueI (string name, string value)
        {
            QueueAction(new SetUserAppInstanceValueAction(name, value, GetAppInstanceManager().GetCurrentAppInstance()), false);
        }
        
        public override void SetAppConfigI (long appConfigID)
        {
            QueueAction(new SetAppConfigAction(appConfigID, GetAppInstanceManager().GetCurrentAppInstance()), false);
        }

        public override State GetStateI ()
        {
            return state;
        }

        private void QueueAction (AnalyticsAction action, bool notify)
        {
            queue.Add(action, notify);
            
            // Since a batch is being added, update timestamps.
            sessionManager.UpdateLatestTime(action.GetTimestamp());
        }

        internal SessionManager GetSessionManager ()
        {
            return sessionManager;
        }

        internal static SessionManager GetStaticSessionManager ()
        {
            if (instance != null)
            {
                return instance.GetSessionManager();
            }
            return null;
        }

        public static AppInstanceManager GetAppInstanceManager ()
        {
        	if (instance != null)
        	{
            	return instance.appInstanceManager;
        	}
        	// Falls back to the limited analytics manager before this class has been constructed.
        	return LimitedConcreteAnalytics.GetAppInstanceManager();
        }

        //For testing, this is used to discern whether the client app version is out of date in the straight get.
        public static AppConfig GetLastAppConfig()
        {
            if (instance != null)
            {
                return instance.client.GetLastAppConfig();
            }
            return null;
        }

        public static long GetTotalSessionMillis ()
        {
            if (instance != null)
            {
                return instance.sessionManager.GetTotalSessionMillis();
            }
            return 0;
        }

        #region Test Support methods

        internal static AnalyticsQueue GetQueue ()
        {
            // These test helpers assume an instance exists and throw otherwise.
            return instance.queue;
        }

        internal static Session GetCurrentSession ()
        {
            return instance.sessionManager.GetCurrentSession();
        }

        public static void SetupUnitTestingAnalytics (string appID, string buildType, LifecycleHandler lifecycleHandler, bool useTimer, AnalyticsQueue premadeQueue,
            AnalyticsClient premadeClient, AnalyticsTimer premadeTimer)
        {
            new ConcreteAnalytics(appID, buildType, lifecycleHandler, useTimer, premadeQueue, premadeClient, premadeTimer);
        }

        public void TestingSetNextBatchID (long newID)
        {
            queue.TestingSetNextBatchID(newID);
        }

        public void TestingPauseTimer ()
        {
            timer.PauseForTesting();
        }

        public void TestingResumeTimer ()
        {
            timer.ResumeForTesting();
        }

        public void TestingSetTimerSeconds (int seconds)
        {
            timer.TestingSetNormalDelayAsSeconds(seconds);
        }

        public static void UnitTestFakeServerSendWithTimestamp (ExtendedDataInputStream fakeServerResponse, long fakeResponseTime)
        {
            instance.client.UnitTestFakeServerSendWithTimestamp(fakeServerResponse, fakeResponseTime);
        }

        public static void UnitTestReassignQueue (AnalyticsQueue newQueue)
        {
            instance.queue = newQueue;
        }

        #endregion
    }
}
