/*
 * Fans every analytics call out to a list of backends built once in the constructor from whichever
 * IDs and flags are supplied. Each forwarding override takes the shared lock and calls the
 * backends in list order, so calls from different threads do not interleave inside the loop. The
 * state query answers from the first backend only. A typed lookup returns one backend for direct
 * use.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rebar.Util;
using UnityEngine;
using Rebar.Sauron;

namespace Rebar.Analytics
{
    public class CompoundAnalytics : Analytics
    {
        /// <summary>
        /// Filled once in the constructor in a fixed order: the limited concrete backend, Unity,
        /// Flurry, Google, then Facebook. It is never empty after construction.
        /// </summary>
        List<Analytics> backends;
        
        /// <summary>
        /// Convenience overload that passes null for the custom parameters.
        /// </summary>
        public CompoundAnalytics(string concreteAppID, string concreteBuildType, AppStore concreteStore, short appVariationID, 
                                     string flurryID, bool enableGoogleAnalytics, bool enableFacebookAnalytics, 
                                 bool unityAnalyticsEnabled, bool editorLogsAnalyticsActions)
            :this(concreteAppID, concreteBuildType, concreteStore, appVariationID, null, flurryID, enableGoogleAnalytics, 
                     enableFacebookAnalytics, unityAnalyticsEnabled, editorLogsAnalyticsActions) 
        {
        }
    
        private object lockObject = new object();

        public CompoundAnalytics(string concreteAppID, string concreteBuildType, AppStore concreteStore, short appVariationID, 
                                     Dictionary<string,string> customParameters,
                                     string flurryID, bool enableGoogleAnalytics, bool enableFacebookAnalytics, 
                                     bool unityAnalyticsEnabled, bool editorLogsAnalyticsActions)
        {
            lock (lockObject)
            {
                backends = new List<Analytics>();
                // Both the app ID and the build type must be non-null and non-empty; otherwise
                // this backend is skipped.
                if (concreteAppID != null && concreteAppID != "" && concreteBuildType != null && concreteBuildType != "")
                 backends.Add(new LimitedConcreteAnalytics(concreteAppID, concreteBuildType, concreteStore, appVariationID,
                                                                 editorLogsAnalyticsActions));
                if (unityAnalyticsEnabled)
                {
                    backends.Add(new UnityAnalyticsAdapter());
                }
                if (flurryID != null && flurryID != "") 
                {
                    backends.Add(new FlurryAnalytics(flurryID));
                }
                if (enableGoogleAnalytics) 
                 backends.Add(new GoogleAnalytics());
                if (enableFacebookAnalytics) 
                 backends.Add(new FacebookAnalytics());
                
                // With every flag off and both IDs empty, construction fails with
                // ArgumentException. This guarantee is what lets GetStateI index the first entry.
                if (backends.Count == 0) 
                    throw new System.ArgumentException("When using CompoundAnalytics, at least one type of anlaytics MUST have information to initialize it (and you really should give two or consider using a different Analytics class)");
            }
        }
        
        /// <summary>
        /// Returns the first backend whose runtime type is assignable from analyticsType, cast to
        /// T. That means analyticsType is that type or derives from it. Returns null when none
        /// matches, and reads the list without taking the lock.
        /// </summary>
        public T GetAnalyticsOfType<T>(Type analyticsType) where T:Analytics
        {
            foreach (var a in backends)
            {
                if (a.GetType().IsAssignableFrom(analyticsType))
                {
                    return (T) a;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// An exception from one backend stops the loop, so later backends in the list do not
        /// receive that event.
        /// </summary>
        public override void LogEventI(EventMetadata eventMetadata, params object[] parameters)
        {
            lock (lockObject)
            {
                foreach(Analytics a in backends) 
                {
                    a.LogEventI(eventMetadata, parameters); 
                }
            }
        }
        
        public override void SetVariableI(long variableID, string variableName, int value, int reasonCode = 0)
        {
            lock (lockObject)
            {
                foreach(Analytics a in backends) 
                {
                    a.SetVariableI(variableID, variableName, value, reasonCode);
                }
            }
        }
        public override void ChangeVariableI(long variableID, string variableName, int changeAmount, int reasonCode = 0)
        {
            lock (lockObject)
            {
                foreach(Analytics a in backends) 
                {
                    a.ChangeVariableI(variableID, variableName, changeAmount, reasonCode);
                }
            }
        }
        
        public override void SetUserAppInstanceValueI(string name, string value)
        {
            lock (lockObject)
            {
                foreach(Analytics a in backends) 
                {
                    a.SetUserAppInstanceValueI(name, value);
                }
            }
        }

        public override void SetAppConfigI (long appConfigID)
        {
            lock (lockObject)
            {
                foreach(Analytics a in backends) 
                {
                    a.SetAppConfigI(appConfigID);
                }   
            }
        }
    
        public override void LogTransactionI (IAPPurchase purchase, string price, string currency)
        {
            lock (lockObject)
            {
                foreach(Analytics a in backends) 
                {
                    a.LogTransactionI(purchase, price, currency);
                }
            }
        }
        
        /// <summary>
        /// Reports the state of whichever backend was added first. For example, that is the limited
        /// concrete backend when an app ID and build type were given.
        /// </summary>
        public override Analytics.State GetStateI()
        {
            lock (lockObject)
            {
                return backends[0].GetStateI();
            }
        }
    }
}
