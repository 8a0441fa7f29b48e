/*
 * Acts as an analytics target that records each call as a dictionary tagged with a type constant
 * and buffers these records until ResendQueuedEvent runs. That method sets replaced, replays the
 * buffer in arrival order through Analytics.GetAnalytics(), and then clears it. From then on,
 * Submit replays each new call at once. Buffering and replay share one lock, so a call that
 * arrives during replay waits and lands after the buffered ones. The keys each builder writes must
 * match the keys Resubmit reads back.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Analytics
{
    public class FastStartAnalytics : Analytics
    {
        /// <summary>
        /// These are the values stored under "type". Resubmit picks which call to replay by
        /// comparing against them.
        /// </summary>
        private const string eventType = "FastStartTypeEvent";
        private const string transactionType = "FastStartTypeTransaction";
        private const string setVariableType = "FastStartTypeSetVariable";
        private const string changeVariableType = "FastStartTypeChangeVariable";
        private const string userAppInstanceType = "FastStartTypeUserAppInstance";
        private const string appConfigType = "FastStartTypeAppConfig";

        /// <summary>
        /// Call records in arrival order. Records are added only while replaced is false.
        /// </summary>
        private List<Dictionary<string, object>> eventsToResubmit;
        private bool replaced;
        private object lockObject = new object ();

        internal FastStartAnalytics()
        {
            this.eventsToResubmit = new List<Dictionary<string, object>>();
        }

        private void Submit(Dictionary<string, object> dict)
        {
            lock (lockObject)
            {
                if (replaced)
                {
                    Resubmit(dict);
                }
                else
                {
                    eventsToResubmit.Add(dict);
                }
            }
        }

        /// <summary>
        /// A record whose type is missing (Get falls back to string.Empty) or unknown matches no
        /// branch and is dropped. Missing keys take the Get defaults, e.g. variableID 0L and
        /// reasonCode 0.
        /// </summary>
        private void Resubmit(Dictionary<string, object> dict)
        {
            string type = dict.Get("type", string.Empty);
            if (FastStartAnalytics.eventType.Equals(type))
            {
                Analytics.GetAnalytics().LogEventI(dict.Get("eventMetadata", (EventMetadata)null), dict.Get("parameters", (object[])null));
            }
            else if (FastStartAnalytics.setVariableType.Equals (type))
            {
                Analytics.GetAnalytics().SetVariableI(dict.Get("variableID", 0L),
                                                      dict.Get("variableName", (string)null),
                                                      dict.Get("toValue", 0),
                                                      dict.Get("reasonCode", 0));
            }
            else if (FastStartAnalytics.changeVariableType.Equals(type))
            {
                Analytics.GetAnalytics().ChangeVariableI(dict.Get("variableID", 0L),
                                                         dict.Get("variableName", (string)null),
                                                         dict.Get("byValue", 0),
                                                         dict.Get("reasonCode", 0));
            }
            else if (FastStartAnalytics.userAppInstanceType.Equals (type))
            {
                SetUserAppInstanceValue(dict.Get("name", (string)null), dict.Get("value", string.Empty));
            }
            else if (FastStartAnalytics.appConfigType.Equals (type))
            {
                SetAppConfig(dict.Get("appConfigID", 0L));
            }
            else if (FastStartAnalytics.transactionType.Equals(type))
            {
                // A missing price falls back to "0" and a missing currency to "USD".
                Analytics.GetAnalytics().LogTransactionI(dict.Get("purchase", (IAPPurchase)null), dict.Get("price", "0"), dict.Get("currency", "USD"));
            }
        }

        /// <summary>
        /// After this runs, the buffer is empty and is never filled again, because replaced stays
        /// true.
        /// </summary>
        internal void ResendQueuedEvent()
        {
            lock (lockObject)
            {
                replaced = true;
                foreach(Dictionary<string, object> dict in eventsToResubmit)
                {
                    Resubmit(dict);
                }
                eventsToResubmit.Clear ();
            }
        }

        public override void LogEventI(EventMetadata eventMetadata, object[] parameters)
        {
            Submit (new Dictionary<string, object>
            {
                { "type", eventType },
                { "eventMetadata", eventMetadata },
                { "parameters", parameters }
            });
        }

        public override void SetVariableI(long variableID, string variableName, int value, int reasonCode = 0)
        {
            // The key "toValue" must match the key Resubmit reads for setVariableType.
            Submit (new Dictionary<string, object>
            {
                { "type", setVariableType },
                { "variableID", variableID },
                { "variableName", variableName },
                { "toValue", value },
                { "reasonCode", reasonCode }
            });
        }

        public override void ChangeVariableI(long variableID, string variableName, int changeAmount, int reasonCode = 0)
        {
            // The key "byValue" must match the key Resubmit reads for changeVariableType.
            Submit (new Dictionary<string, object>
            {
                { "type", changeVariableType },
                { "variableID", variableID },
                { "variableName", variableName },
                { "byValue", changeAmount },
                { "reasonCode", reasonCode }
            });
        }

        public override void SetUserAppInstanceValueI(string name, string value)
        {
            Submit (new Dictionary<string, object>
            {
                { "type", userAppInstanceType },
                { "name", name },
                { "value", value }
            });
        }

        public override void SetAppConfigI(long appConfigID)
        {
            Submit (new Dictionary<string, object>
            {
                { "type", appConfigType },
                { "appConfigID", appConfigID },
            });
        }

        public override void LogTransactionI(IAPPurchase purchase, string price, string currency)
        {
            Submit (new Dictionary<string, object>
            {
                { "type", transactionType },
                { "purchase", purchase },
                { "price", price },
                { "currency", currency }
            });
        }

        /// <summary>
        /// Always Running, whether or not the buffer has been replayed.
        /// </summary>
        public override Analytics.State GetStateI()
        {
            return State.Running;
        }
    }
}
