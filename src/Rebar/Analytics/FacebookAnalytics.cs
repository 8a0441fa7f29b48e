/*
 * Sends analytics calls to the FB SDK as app events. Until FB reports it is initialized, events
 * wait in two parallel static queues. The session flag, the queues and the lock are static, so
 * every instance shares them. The flag becomes true on the first EnsureSessionStarted call that
 * finds FB initialized, and that call also flushes the queues in order. The check runs on
 * construction, on each Aragog resume and before every logged event, so queued events go out at
 * the first of these after initialization. Shutdown only clears the flag.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using Facebook.Unity;

namespace Rebar.Analytics
{
    public class FacebookAnalytics : Analytics
    {
        private static bool sessionStarted = false;
        /// <summary>
        /// Kept in step with queuedParameters: every enqueue adds to both queues and every flush
        /// dequeues from both, so each name stays paired with its parameters by position.
        /// </summary>
        private static Queue<String> queuedEventNames = new Queue<String>();
        private static Queue<Dictionary<string, Object>> queuedParameters = new Queue<Dictionary<string, object>>();
        private static object lockObject = new object();

        public FacebookAnalytics()
        {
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

                // Once this is false, the next EnsureSessionStarted that finds FB initialized sets
                // it again, so events logged after shutdown are still sent rather than queued.
                sessionStarted = false;
                //FB doesn't seem to have an end session, so just mark it as false.
            }
        }

        private void EnsureSessionStarted()
        {
            lock (lockObject)
            {
                if (sessionStarted)
                    return;
                
                if (FB.IsInitialized)
                {
                    sessionStarted = true;
                    while (queuedEventNames.Count > 0)
                    {
                        // Flushed events are sent on whatever thread called EnsureSessionStarted,
                        // while DoLogEvent hands direct sends to the Unity main thread.
                        FB.LogAppEvent(queuedEventNames.Dequeue(), 0, queuedParameters.Dequeue());
                    }
                }

            }
        }

        private void DoLogEvent(string eventName, Dictionary<string, Object> parameters)
        {
            EnsureSessionStarted();
            // Read under the same lock as the flush, so an event is either queued before a flush
            // or sent directly after it.
            lock (lockObject)
            {
                if (sessionStarted)
                {
                    ThreadingUtil.Instance.RunOnUnityMainThread(delegate
                        {
                            FB.LogAppEvent(eventName, 0, parameters);
                        });
                }
                else
                {
                    queuedEventNames.Enqueue(eventName);
                    queuedParameters.Enqueue(parameters);
                }
            }
        }

        /// <summary>
        /// Each argument is keyed by the ParameterNames entry at the same index. The loop runs over
        /// the arguments, so ParameterNames needs at least that many entries. ParameterTypes is not
        /// read.
        /// </summary>
        public override void LogEventI(EventMetadata eventMetadata, object[] parameters)
        {

            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            for (int i = 0; i < parameters.Length; i++)
            {
                dict.Put(eventMetadata.ParameterNames[i], parameters[i]);

            }

            DoLogEvent(eventMetadata.EventName, dict);
        }

        /// <summary>
        /// The variable name becomes part of the event name, e.g. "Set Variable - coins".
        /// variableID and reasonCode are not sent.
        /// </summary>
        public override void SetVariableI(long variableID, string variableName, int value, int reasonCode = 0)
        {
            DoLogEvent("Set Variable - " + variableName, new Dictionary<string, Object> { { "value", value } });
        }

        public override void ChangeVariableI(long variableID, string variableName, int changeAmount, int reasonCode = 0)
        {
            DoLogEvent("Change Variable - " + variableName, new Dictionary<string, Object> { { "change amount", changeAmount } });
        }

        public override void SetUserAppInstanceValueI(string name, string value)
        {
            DoLogEvent("Set User App Instance - " + name, new Dictionary<string, Object> { { "value", value } });
        }

        public override void SetAppConfigI(long appConfigID)
        {
            DoLogEvent("App Config Downloaded", new Dictionary<string, Object> { { "App Config ID", appConfigID } });
        }

        /// <summary>
        /// Reads the shared flag without taking the lock. This never returns Paused, only Running
        /// while the flag is set and Stopped otherwise.
        /// </summary>
        public override Analytics.State GetStateI()
        {
            if(!sessionStarted)
                return State.Stopped;

            return State.Running;
        }

    }
}
