/*
 * Sends analytics calls to FlurryManager as events whose parameters are all strings, and opens a
 * session before each event if none is open. The session flag and lock are static, shared by all
 * instances. A session is opened on construction, on each Aragog resume and before each event, and
 * closed on Aragog shutdown, which also records pauseTime. GetStateI derives Stopped, Running or
 * Paused from the flag and pauseTime.
 */
using Rebar.Util;
using System.Collections.Generic;

namespace Rebar.Analytics
{
    public class FlurryAnalytics : Analytics
    {
        private string flurryID;
        /// <summary>
        /// Static, while flurryID and pauseTime belong to each instance, so a session opened by any
        /// instance counts as started for all of them.
        /// </summary>
        private static bool sessionStarted;
        private static object lockObject = new object();
        private long pauseTime;

        public FlurryAnalytics(string id)
        {
            flurryID = id;
            Aragog.Instance.OnResume += EnsureSessionStarted;
            Aragog.Instance.OnShutdown += HandleOnApplicationQuitEvent;

            EnsureSessionStarted();
        }

        private void HandleOnApplicationQuitEvent()
        {
            lock (lockObject)
            {
                if (!sessionStarted)
                    return;

                sessionStarted = false;
                FlurryManager.OnEndSession();
                // Elapsed-realtime milliseconds at shutdown. The shown code never resets it to
                // zero, so after the first shutdown GetStateI no longer returns Stopped for this
                // instance.
                pauseTime = TimeManager.GetElapsedRealtime();
            }
        }

        private void EnsureSessionStarted()
        {

            lock (lockObject)
            {
                if (sessionStarted)
                    return;
                
                sessionStarted = true;
                FlurryManager.OnStartSession(flurryID);
           
            }
        }

        private void DoLogEvent(string eventName, Dictionary<string, string> parameters)
        {
            EnsureSessionStarted();
            // The event is sent outside the lock, after the session check.
            FlurryManager.OnEvent(eventName, parameters);
        }

        /// <summary>
        /// Strings are kept as they are, other values go through ToString (42 becomes "42"), and
        /// null becomes the text "null". Names come from ParameterNames by the same index.
        /// </summary>
        public override void LogEventI(EventMetadata eventMetadata, object[] parameters)
        {

            Dictionary<string, string> dict = new Dictionary<string, string>();
            for (int i = 0; i < parameters.Length; i++)
            {
                string parameter = parameters[i] as string;

                if(parameter == null)
                {
                    if(parameters[i] != null)
                    {
                        parameter = parameters[i].ToString();
                    }
                    else
                    {
                        parameter = "null";
                    }
                }

                dict.Put(eventMetadata.ParameterNames[i], parameter);
            }

            DoLogEvent(eventMetadata.EventName, dict);
        }

        public override void SetVariableI(long variableID, string variableName, int value, int reasonCode = 0)
        {
            DoLogEvent("Set Variable - " + variableName, new Dictionary<string, string> { { "value", value.ToString() } });
        }

        public override void ChangeVariableI(long variableID, string variableName, int changeAmount, int reasonCode = 0)
        {
            DoLogEvent("Change Variable - " + variableName, new Dictionary<string, string> { { "change amount", changeAmount.ToString() } });
        }

        public override void SetUserAppInstanceValueI(string name, string value)
        {
            // The value is passed through unchanged, so it may be null.
            DoLogEvent("Set User App Instance - " + name, new Dictionary<string, string> { { "value", value } });
        }

        public override void SetAppConfigI(long appConfigID)
        {
            DoLogEvent("App Config Downloaded", new Dictionary<string, string> { { "App Config ID", appConfigID.ToString() } });
        }

        /// <summary>
        /// No session and no shutdown yet gives Stopped. A shutdown with no restart since gives
        /// Paused. An open session gives Running, whatever pauseTime holds.
        /// </summary>
        public override Analytics.State GetStateI()
        {
            if(!sessionStarted && pauseTime == 0)
                return State.Stopped;
            else if(sessionStarted)
                return State.Running;

            return State.Paused;
        }
    }
}
