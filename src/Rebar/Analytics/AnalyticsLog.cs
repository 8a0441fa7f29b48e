/*
 * Routes analytics messages to the analytics queue and, when EchoMessagesToConsole is set, to the
 * tagged console log. W and E store a formatted line in the queue summary, ErrorWhileSending hands
 * text to the queue's send-error handling, and D only reaches the console.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using Rebar.Util;

namespace Rebar.Analytics {
    public class AnalyticsLog
    {
        private const string tag = "ConcreteAnalytics";
        /// <summary>
        /// Static, so switching it off silences console output for every caller; queue logging
        /// still happens.
        /// </summary>
        public static bool EchoMessagesToConsole = true;
        public static void W (string message, bool holdsQueueLock, params object[] args)
        {
            ConcreteAnalytics.GetQueue ().LogToSummary ("Warning:" + String.Format (message, args), holdsQueueLock);
            if (EchoMessagesToConsole) {
                Log.TagW (tag, message, args);
            }
        }
    
        public static void E (string message, bool holdsQueueLock, Exception e, params object[] args)
        {
            // The stack trace is appended only when e is non-null.
            ConcreteAnalytics.GetQueue ().LogToSummary ("Error:" + String.Format (message, args) + (e != null ? ": " + e.StackTrace : string.Empty), holdsQueueLock);
            if (EchoMessagesToConsole) {
                Log.TagE (tag, message, e, args);
            }
        }
    
        public static void D (string message, params object[] args)
        {
            if (EchoMessagesToConsole) {
                Log.TagD (tag, message, args);
            }
        }
            
        public static void ErrorWhileSending (List<BatchSummary> batches, string message, Exception e, object arg)
        {
            // Passes two texts: a full one with arg and the exception, and a short one with the
            // message alone. arg is either the batch list or a response code.
            ConcreteAnalytics.GetQueue ().ErrorWhileSending (batches, "Error:" + message + arg + ": " + e, "Error:" + message);
            if (EchoMessagesToConsole) {
                Log.TagE (tag, message + arg, e);
            }
        }

    }
}
