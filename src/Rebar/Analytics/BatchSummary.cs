using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Analytics
{
    /// <summary>
    /// Object used to keep track of batches that are queued to be sent or retried.
    /// </summary>
    public class BatchSummary
    {
        /// <summary>
        /// At most this many sessions are kept; merging and adding drop the oldest first so the
        /// newest three remain.
        /// </summary>
        private const int maxLastSessions = 3;
        private const int maxLastErrors = 3;
        
        private AppInstance appInstance;
        
        private long startBatchID;
        private long endBatchID;
        
        /// <summary>
        /// Copy of the session that was still open when the previous batch ended, so a batch can
        /// describe a session that began before it.
        /// </summary>
        private Session continuedSession;
        private int sessionsStarted;
        private List<Session> lastSessions;
        
        private int actions;
        private int sendAttempts;
        
        private int clientErrors;
        private List<string> lastErrors;
    
        private BatchType batchType = BatchType.Unknown;
        
        private Batch batch;
        private bool batchDirty;

        /// <summary>
        /// Leaves all counters at zero and both lists empty; used only as the starting point for
        /// Read.
        /// </summary>
        private BatchSummary()
        {
            lastSessions = new List<Session>();
            lastErrors = new List<string>();
        }
        
        /// <summary>
		/// Create a batch with one more batch ID based on a previous batch's summary.
		/// </summary>
        public BatchSummary(BatchType batchType, long batchID, BatchSummary previousSummary, AppInstance appInstance)
            : this()
        {
			this.batchType = batchType;
			
            // A new summary covers exactly one batch ID; merging later widens the range.
            startBatchID = endBatchID = batchID;
            this.appInstance = appInstance;
            
            if (previousSummary != null)
            {
                Session previousOpenSession = previousSummary.GetCurrentOpenSession();
                if (previousOpenSession != null)
                {
                    // A fresh Session carrying only the ID, config and start time, so later
                    // changes here never alter the previous summary's session.
                    continuedSession = new Session(previousOpenSession.AppInstance);
                    continuedSession.AppSessionID = previousOpenSession.AppSessionID;
                    continuedSession.AppConfigID = previousOpenSession.AppConfigID;
                    continuedSession.StartTime = previousOpenSession.StartTime;
                }
            }
        }

        public Batch GetBatch ()
        {
            return batch;
        }

        public long GetStartBatchID()
        {
            return startBatchID;
        }

        public long GetEndBatchID()
        {
            return endBatchID;
        }

        public BatchType GetBatchType ()
        {
            return batchType;
        }

        public int GetActionCount ()
        {
            return actions;
        }

        public void IncrementSendAttempts ()
        {
            sendAttempts ++;
        }

        /** The most up to date app instance for this batch */
        public AppInstance GetAppInstance ()
        {
            return appInstance;
        }

        public ulong GetAppInstanceID ()
        {
            return appInstance.GetAppInstanceID();
        }

        /// <summary>
        /// The continued session is preferred over the newest last session; a session counts as
        /// open only while its EndTime is null.
        /// </summary>
        private Session GetCurrentOpenSession()
        {
            if (continuedSession != null && continuedSession.EndTime == null)
            {
                return continuedSession;
            }
            if (lastSessions.Count > 0 && lastSessions[lastSessions.Count-1].EndTime == null)
            {
                return lastSessions[lastSessions.Count-1];
            }
            return null;
        }

        public bool AppInstanceIDIdentical (ulong newID)
        {
            return appInstance.GetAppInstanceID() == newID;
        }
        
        /// <summary>
        /// Merge this summary with the given other summary.
        /// </summary>
        public void MergeIntoThis(BatchSummary other)
        {
            // Both the numeric ID and the full instance must agree, so batches from different app
            // versions or devices are never combined.
            if (appInstance.GetAppInstanceID() != other.appInstance.GetAppInstanceID() || !appInstance.Matches(other.appInstance))
            {
                throw new Exception("App Instances not the same: " + this + ", " + other);
            }
            // Ranges must touch or overlap; for example 5-7 accepts 8-9 or 3-4 but rejects 9-10 or
            // 1-3.
            if (other.startBatchID > endBatchID + 1 || other.endBatchID < startBatchID -1)
            {
                throw new Exception("Batches are not adjacent: " + this + ", " + other);
            }

            // Use the most current ContinuedSession based on which comes later (among this and other's summaries).
            Session otherContinuedSession = other.continuedSession;
            // When other is the later range, its continued session is the tail of this summary's
            // still open session and is folded into it.
            if (other.endBatchID > endBatchID)
            {
                if (otherContinuedSession != null &&  continuedSession != null && continuedSession.EndTime == null
                        && otherContinuedSession.AppSessionID == continuedSession.AppSessionID)
                {
                    continuedSession = continuedSession.CopyAndMergeAfterSessionStarted(otherContinuedSession);
                }
            }
            else
            {
                if (continuedSession != null && otherContinuedSession != null && otherContinuedSession.EndTime == null
                        && continuedSession.AppSessionID == otherContinuedSession.AppSessionID)
                {
                    otherContinuedSession = otherContinuedSession.CopyAndMergeAfterSessionStarted(continuedSession);
                }
            }
            
            // Only the summary whose range starts first keeps its continued session, because that
            // is the one still open at the start of the merged range.
            if (other.startBatchID <= startBatchID)
            {
                continuedSession = otherContinuedSession;
            }
            
            sessionsStarted += other.sessionsStarted;

            // Merge the lastSession in the list.
            if (other.endBatchID > endBatchID)
            {
                // If this summary's newest session is still open and other continues it, the two
                // halves are joined into one entry instead of being counted twice.
                if (lastSessions.Count > 0)
                {
                    Session mergingSession = lastSessions[lastSessions.Count-1];
                    if (otherContinuedSession != null && mergingSession.EndTime == null && otherContinuedSession.AppSessionID == mergingSession.AppSessionID)
                    {
                        lastSessions.RemoveAt(lastSessions.Count-1);
                        // Finish merging this session from other summary.
                        mergingSession = mergingSession.CopyAndMergeAfterSessionStarted(otherContinuedSession);
                        lastSessions.Add(mergingSession);
                    }
                }
                for (int x = 0; x < other.lastSessions.Count; x++)
                {
                    if (lastSessions.Count >= maxLastSessions)
                    {
                        lastSessions.RemoveAt(0);
                    }
                    lastSessions.Add(other.lastSessions[x]);
                }
            }
            else
            {
                // Other is earlier, so its sessions go in front, newest first; once the list is
                // full the older ones are dropped, keeping the most recent.
                for (int x = other.lastSessions.Count - 1; x >= 0; x--)
                {
                    if (lastSessions.Count >= maxLastSessions)
                    {
                        break;
                    }

                    Session mergeSession = other.lastSessions[x];
                    // Only other's last session can still be open and continued by this summary's
                    // continued session.
                    if (x == other.lastSessions.Count-1 && mergeSession.EndTime == null && continuedSession != null && continuedSession.AppSessionID == mergeSession.AppSessionID)
                    {
                        // Finish merging this session from other summary.
                        mergeSession = mergeSession.CopyAndMergeAfterSessionStarted(continuedSession);
                    }
                    lastSessions.Insert(0, mergeSession);
                }
            }

            actions += other.actions;
            sendAttempts += other.sendAttempts;
            
            clientErrors += other.clientErrors;

            // Merge the lastErrors in the list in the same way lastSessions was merged
            if (other.endBatchID > endBatchID)
            {
                for (int x = 0; x < other.lastErrors.Count; x++)
                {
                    if (lastErrors.Count >= maxLastErrors)
                    {
                        lastErrors.RemoveAt(0);
                    }
                    lastErrors.Add(other.lastErrors[x]);
                }
            }
            else
            {
                for (int x = other.lastErrors.Count - 1; x >= 0; x--)
                {
                    if (lastErrors.Count >= maxLastErrors)
                    {
                        break;
                    }
                    lastErrors.Insert(0, other.lastErrors[x]);
                }
            }

            // The merged range is the union; for example 5-7 merged with 8-9 becomes 5-9.
            startBatchID = Math.Min(startBatchID, other.startBatchID);
            endBatchID = Math.Max(endBatchID, other.endBatchID);
        }

        /// <summary>
        /// Are these batches mergeable? (Re: IDs and AppInstanceID)
        /// </summary>
        public bool CanMergeWith(BatchSummary other)
        {
            // Make sure versions are compatible.
            if (appInstance.GetAppInstanceID() != other.appInstance.GetAppInstanceID() || !appInstance.Matches(other.appInstance))
            {
                return false;
            }
            if (other.startBatchID > endBatchID + 1 || other.endBatchID < startBatchID -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This just sets the values, but doesn't do a full merge, and mostly exists for testing.
        /// For details, call MergeIntoThis.<br>
        /// You'd call this if you trust this is the right order of the batches and you'll clean up the other one.
        /// </summary>
        public void SetValuesToMergeWith(BatchSummary other)
        {
            // Takes over other's range and app instance as they are, with no checks and no merging
            // of counts or sessions.
            startBatchID = other.startBatchID;
            endBatchID = other.endBatchID;
            // Writes other's ID into the current instance object before the reference is replaced,
            // so anything else holding that object sees the new ID.
            appInstance.SetAppInstanceID(other.appInstance.GetAppInstanceID());
            appInstance = other.appInstance;
        }


        public static BatchSummary PrepareToRead()
        {
            return new BatchSummary();
        }
        
        public object Read(ExtendedDataInputStream input)
        {
            return InternalRead(input);
        }
        
        private object InternalRead(ExtendedDataInputStream input)
        {
            // Fields must be read in exactly the order Write emits them; any change to one side
            // must be mirrored in the other.
            batchType = BatchTypeExtensions.GetByID(input.ReadByte());
            List<object> checkInfos = new List<object>();

            // Smallest appinstanceID means this is the appInstance that is most immature
            input.ReadUnsignedLong();
            
            appInstance = new AppInstance();
            appInstance.Read(input);
            
            startBatchID = input.ReadUnsignedInt();
            endBatchID = input.ReadUnsignedInt();
            long continuedSessionID = input.ReadUnsignedInt();
            // A zero ID marks that there is no continued session, matching the zero Write emits.
            if (continuedSessionID != 0)
            {
                continuedSession = new Session(appInstance);
                checkInfos.Add(continuedSession.Read(continuedSessionID, input, false, true));
            }
            sessionsStarted = (int) input.ReadUnsignedInt();
            
            long lastSessionID = input.ReadUnsignedInt();
            // Sessions are read until a zero ID is met, at most three times, which matches the
            // zero Write puts after the list.
            for (int x = 0; x < maxLastSessions && lastSessionID != 0; x++)
            {
                Session session = new Session(appInstance);
                checkInfos.Add(session.Read(lastSessionID, input, false, false));
                lastSessions.Add(session);
                if (session.StartTime == null)
                {
                    AnalyticsLog.E("Null startTime for {0}th last session of batch with ID: {1}", false, new Exception(string.Empty), x, startBatchID);
                }
                lastSessionID = input.ReadUnsignedInt();
                if (session.EndTime == null && lastSessionID != 0)
                {
                    AnalyticsLog.E("Null endTime for {0}th last session, but we have more last sessions to load for batch with ID: {1}", false, new Exception(string.Empty), x, startBatchID);
                }
            }
            
            actions = (int) input.ReadUnsignedInt();
            sendAttempts = (int) input.ReadUnsignedInt();
            clientErrors = (int) input.ReadUnsignedInt();
            // Write stores at most the stored messages, so only min(3, clientErrors) strings are
            // read even if the count is larger.
            for (int x = 0; x < Math.Min(maxLastErrors, clientErrors); x++)
            {
                lastErrors.Add(input.ReadUTF());
            }
            
            // The trailing debug string is read only to advance the stream.
            input.ReadUTF();
            return checkInfos;
        }

        /// <summary>
        /// Returns one check info per written session, continued session first, in the order Check
        /// expects to consume them.
        /// </summary>
        public object Write(ExtendedDataOutputStream output, long currentTimestamp, bool alwaysWriteAppInstance, bool includeAppInstanceID, string debugString)
        {
            List<object> checkInfos = new List<object>();
            output.WriteByte(BatchTypeExtensions.GetID(batchType));

            output.WriteUnsignedLong(appInstance.GetAppInstanceID());
            // The full instance is written when it has no ID yet (zero) or when the caller asks
            // for it.
            if (appInstance.GetAppInstanceID() == 0 || alwaysWriteAppInstance)
            {
                appInstance.Write(output, includeAppInstanceID);
            }
            
            output.WriteUnsignedInt(startBatchID);
            output.WriteUnsignedInt(endBatchID);
            if (continuedSession != null)
            {
                checkInfos.Add(continuedSession.Write(output, currentTimestamp, false, true, includeAppInstanceID));
            }
            else
            {
                output.WriteUnsignedInt(0);
            }
            output.WriteUnsignedInt(sessionsStarted);
            foreach (Session session in lastSessions)
            {
                checkInfos.Add(session.Write(output, currentTimestamp, false, false, includeAppInstanceID));
            }
            // Ends the session list with a zero hash, so the reader knows where to stop.
            output.WriteUnsignedInt(0); // Write null last session hash after list
            output.WriteUnsignedInt(actions);
            output.WriteUnsignedInt(sendAttempts);
            output.WriteUnsignedInt(clientErrors);
            foreach(string lastError in lastErrors)
            {
                output.WriteUTF(lastError);
            }
            

            output.WriteUTF(debugString);

            return checkInfos; // For sessions
        }
        
        public override string ToString()
        {
            return "Batch " + startBatchID + "-" + endBatchID + " (" + appInstance.GetAppInstanceID() + ")";
        }
        

        /// <summary>
        /// Go through the elements in the Batch Summary and calculate an int that locks up these values.
        /// We need this number because we'll use it to determine whether or not a whole batch is valid
        /// after sending them to the device and having the device send data back.
        /// </summary>
        /// <param name="checkInfo">Check info.</param>
        public long Check(object checkInfo)
        {
            // Removes the continued session's entry from the caller's list, so the list is changed
            // and is not valid for a second call.
            List<object> checkInfos = (List<object>) checkInfo;
            object continuedSessionCheckInfo = null;
            if (continuedSession != null) {
                continuedSessionCheckInfo = checkInfos[0]; // The continued session's check info is first in the list
                checkInfos.RemoveAt(0);
            }

            // Each term is kept small by division or modulo; for example a startBatchID of 40 adds
            // 40 % 17 = 6. The constants stand in for missing parts, for example 105 when there is
            // no continued session.
            return BatchTypeExtensions.GetID(batchType) + (long)(appInstance.GetAppInstanceID() / 7) + startBatchID % 17 + endBatchID % 15 + (continuedSession != null ? continuedSession.Check(continuedSessionCheckInfo)/3 : 105) + (sessionsStarted/19) + LastSessionsCheck(checkInfos) + actions % 18 + sendAttempts % 23 + clientErrors % 8 + LastErrorsCheck();
        }
        
        private long LastSessionsCheck(List<object> checkInfos)
        {
            long result = 831;
            if (lastSessions != null)
            {
                for (int x = 0; x < Math.Min(maxLastSessions, lastSessions.Count); x++)
                {
                    // Adding the index weight x*13 makes the order matter, so the same sessions in
                    // a different order give a different value.
                    result += x * 13 + lastSessions[x].Check(checkInfos[x])/6;
                }
            }
            return result;
        }
        
        private long LastErrorsCheck()
        {
            long result = 29;
            if (lastErrors != null)
            {
                for (int x = 0; x < Math.Min(maxLastErrors, lastErrors.Count); x++)
                {
                    // string.GetHashCode can differ between runtimes, so this value is only
                    // comparable within one process.
                    result += x * 17 + lastErrors[x].GetHashCode()/14;
                }
            }
            return result;
        }

        /**
         * Make sure to loadBatchIfNeeded in testing.
         */
        public bool AddAction (AnalyticsAction action)
        {
            bool success = true;
            // Only the current batch holds actions in memory; other types only log an error and
            // report success.
            if (batchType == BatchType.Current)
            {
                success = LoadBatchIfNeeded();
                if (!success)
                {
                    return success;
                }
                
                
                // We don't always have a thread lock around each of these actions being added to
                // the queue (as opposed to the session manager which takes place of synchronization.
                // Based on this, it is possible that we let certain non-startsession events through
                // if the session is closed, and we don't start a session when a startSessionAction isn't
                // present. These extra actions should be fixed by making sure to check if the action is
                // relevant based on the above checks. We need to do a check in the query on the server
                // anyway if we may possibly be on an old version of the client and we want the server to
                // be robust enough to handle it.
                if (action is StartSessionAction && GetCurrentOpenSession() != null)
                {
                    // Usually we do this when we transition from normal execution to test mode. We need to end this session so that we don't start a
                    // test with a continued session.
                    Session closedSession = ConcreteAnalytics.GetStaticSessionManager().FindMatchingSessionForStartAction(
                                                GetCurrentOpenSession().AppInstance, GetCurrentOpenSession().AppSessionID, action.GetTimestamp());
                    if (closedSession != null)
                    {
                        EndSessionAction endAction = new EndSessionAction(closedSession.getTotalSessionMillis(), closedSession.AppInstance);
                        endAction.SetTimestamp(closedSession.EndTime != null ? closedSession.EndTime : closedSession.LatestTime);
                        // Recursive call; an EndSessionAction skips both repair branches, so this
                        // never recurses further.
                        AddAction(endAction);
                    }
                    else
                    {
                        AnalyticsAction mostRecentAction = GetMostRecentAnalyticsAction(action);
                        EndSessionAction endAction = new EndSessionAction(mostRecentAction.AppInstance);
                        endAction.SetTimestamp(mostRecentAction.GetTimestamp());
                        AddAction(endAction);
                        AnalyticsLog.E("Unable to find a matching session when trying to create an EndSession for a StartSessionAction that is being created when a session is still open.", false, new Exception("Unable to find a matching session when trying to create an EndSession for a StartSessionAction that is being created when a session is still open."));
                    }
                }
                else if (!(action is StartSessionAction) && GetCurrentOpenSession() == null)
                {
                    // Usually we do this when we transition from a test mode to normal mode. We have no session open but we need one for normal analytics.
                    Session matchingSession = ConcreteAnalytics.GetStaticSessionManager().FindMatchingSessionForNoSessionOpen(action.AppInstance, action.GetTimestamp());
                    if (matchingSession != null)
                    {
                        StartSessionAction startAction = new StartSessionAction(matchingSession.AppSessionID, matchingSession.AppInstance);
                        startAction.SetTimestamp(matchingSession.StartTime);
                        // Recursive call; a StartSessionAction with no open session skips both
                        // repair branches.
                        AddAction(startAction);
                    }
                    else
                    {
                        StartSessionAction startAction = new StartSessionAction(Session.NewAppSessionID(), action.AppInstance);
                        startAction.SetTimestamp(action.GetTimestamp());
                        AddAction(startAction);
                        AnalyticsLog.E("Unable to find a matching session when trying to create a StartSessionAction for an AnalyticsAction that is being created when a session is not open.", false, new Exception("Unable to find a matching session when trying to create a StartSessionAction for an AnalyticsAction that is being created when a session is not open."));
                    }
                }

                batch.AddAction(action);
                batchDirty = true;
                actions ++;
                
                // This would happen if we loaded an invalid one from file. Sometimes the action count is written
                // for null options so the actions count is correct, but the batch is actually invalid.
                if (actions != batch.GetActions().Count)
                {
                    AnalyticsLog.W("Summary {0} had incorrect action count. Should have been {1} but was {2}", false, this, batch.GetActions().Count, actions);
                    actions = batch.GetActions().Count;
                }

                if (action is StartSessionAction)
                {
                    sessionsStarted++;
                    if (lastSessions.Count >= maxLastSessions)
                    {
                        lastSessions.RemoveAt(0);
                    }
                    Session newSession = new Session(action.AppInstance);
                    // The new session entry copies the session manager's current session, not
                    // values on the action.
                    Session currentSession = ConcreteAnalytics.GetCurrentSession();
                    newSession.AppSessionID = currentSession.AppSessionID;
                    newSession.AppConfigID = currentSession.AppConfigID;
                    newSession.StartTime = currentSession.StartTime;
                    lastSessions.Add(newSession);
                }
                else if (action is EndSessionAction)
                {
                    if (GetCurrentOpenSession() != null) {
                        GetCurrentOpenSession().EndTime = action.GetTimestamp();
                    }
                }
                else if (action is SetAppConfigAction)
                {
                    // Adjust appconfig for session (this fixes multiple appconfigids per session query bug)
                    if (GetCurrentOpenSession() != null) {
                        // Keeps one config ID per session by overwriting the open session's value.
                        GetCurrentOpenSession().AppConfigID = ((SetAppConfigAction) action).GetAppConfigID();
                    }
                }
            }
            else
            {
                AnalyticsLog.E("Trying to add analytics actions to a summary that does not have a batch. This summary is a {0}", false, new Exception("Trying to add analytics actions to a summary that does not have a batch."), BatchTypeExtensions.GetName(batchType));
            }
            return success;
        }

        private AnalyticsAction GetMostRecentAnalyticsAction (AnalyticsAction currentlyBeingCreated)
        {
            AnalyticsAction action = batch.GetMostRecentAnalyticsAction();
            if (action == null)
            {
                // With an empty batch, the action being added gives the timestamp for the end
                // action.
                return currentlyBeingCreated;
            }
            
            return action;
        }


        /// <summary>
        /// Adds an error to the last errors list.
        /// </summary>
        public void AddToLog(string message)
        {
            // Counts every error even after the oldest message is evicted, so clientErrors can
            // exceed the three stored messages.
            clientErrors ++;
            if (lastErrors.Count >= maxLastErrors)
            {
                lastErrors.RemoveAt(0);
            }
            lastErrors.Add(message);
        }

        /// <summary>
        /// Loads the batch if necessary. This will probably be done for the current batch summary, and any
        /// batch that comes in that is marked as something else and has actions that we want to append
        /// to it. Returns whether it successfully loads the batch.
        /// <br><br>
        /// Might be worth it to load this in a different thread. We would want to update a different variable
        /// to wait on in that case.
        /// </summary>
        public bool LoadBatchIfNeeded()
        {
            bool success = true;
            if (batchType == BatchType.Current)
            {
                // An already loaded batch is kept; its unsaved changes are not reloaded from the
                // file.
                if (batch != null)
                {
                    return success;
                }
    			batch = new Batch(startBatchID);
                success = batch.LoadFromFile(appInstance);
                // A freshly loaded batch matches its file, so nothing is dirty.
                batchDirty = false;
            }
            else
            {
                AnalyticsLog.E("Trying to load a batch in a BatchSummary that doesn't have a batch. This summary is a {0}", false, new Exception("Trying to load a batch in a BatchSummary that doesn't have a batch."), BatchTypeExtensions.GetName(batchType));
            }
            return success;
        }

        /// <summary>
        /// Saves the batch to the file
        /// </summary>
        public void WriteBatchToFileIfDirty()
        {
            if (batchType == BatchType.Current)
            {
                if (batch == null)
                {
                    return;
                }
                if (batchDirty)
                {
                    batch.WriteToFile();
                    batchDirty = false;
                }
            }
            else
            {
                AnalyticsLog.E("Trying to save a batch in a BatchSummary that doesn't have a batch. This summary is a {0}", false, new Exception("Trying to save a batch in a BatchSummary that doesn't have a batch."), BatchTypeExtensions.GetName(batchType));
            }
        }

        /// <summary>
        /// Closes the batch, optionally saving it first.
        /// </summary>
        /// <param name='saveFile'> Save file. </param>
        public void CloseBatch(bool saveFile)
        {
            if (batch != null && saveFile)
            {
                WriteBatchToFileIfDirty();
            }
            else if (!saveFile && batchType == BatchType.Current)
            {
                // If we don't want to save this one, we need to clean up the file.
                Batch.DeleteFileIfExists(startBatchID);
            }
            batch = null;
        }


        /// <summary>
        /// Determines whether this instance is similar to the specified error.
        /// </summary>
        /// <returns><c>true</c> if this instance is similar to the specified error; otherwise, <c>false</c>.</returns>
        /// <param name="unformattedError">Unformatted error.</param>
        public bool HasSimilarError(string unformattedError)
        {
            foreach (string currentError in lastErrors)
            {
                if (currentError.StartsWith(unformattedError))
                {
                    return true;
                }
            }
            return false;
        }


        public void AddSimilarError(string unformattedError) {
            for (int x= 0; x < lastErrors.Count; x++)
            {
                string currentError = lastErrors[x];
                // Matches by prefix, so the stored message may carry a "(n)" counter and trailing
                // text after it.
                if (currentError.StartsWith(unformattedError))
                {
                    int count = 1;
                    int index = unformattedError.Length;
                    string subString = currentError.Substring(index);
                    int endIndex = subString.IndexOf(")");

                    // The counter is only read when the text right after the prefix starts with
                    // "(" and has a ")"; otherwise count stays 1 and becomes 2.
                    if (subString.IndexOf ("(") == 0 && endIndex != -1)
                    {
                        index += endIndex + 1;
                        subString = subString.Substring(1, endIndex - 1);
                        try {
                            count = int.Parse(subString);
                        } catch (Exception) {
                            //nothing to do here. it's an issue with formatting, but should cause no bugs in the analytics queue.
                        }
                    }

                    // For example "Err(2) x" with prefix "Err" becomes "Err(3) x"; only the first
                    // match is updated.
                    currentError = unformattedError + "(" + (count + 1) + ")" + currentError.Substring(index);
                    lastErrors.RemoveAt (x);
                    lastErrors.Insert(x, currentError);
                    break;
                }
            }
        }


        public void DropBatch ()
        {
            // The type is set before closing, so CloseBatch sees a non-current type and leaves the
            // file in place.
            batchType = BatchType.Dropped;
            CloseBatch(false);
        }

        public int GetErrorCount ()
        {
            return clientErrors;
        }

        public List<string> GetLastErrors ()
        {
            return lastErrors;
        }

        public int GetLastSessionsCount()
        {
            return lastSessions == null ? 0 : lastSessions.Count;
        }

        public object GetFirstSessionEndTime()
        {
            if (lastSessions != null && lastSessions.Count > 0)
            {
                return lastSessions[0].EndTime;
            }
            return null;
        }

        public long GetFirstSessionAppConfigID()
        {
            if (lastSessions != null && lastSessions.Count > 0)
            {
                return lastSessions[0].AppConfigID;
            }
            return 0;
        }

        public long GetFirstSessionLengthInMillis()
        {
            if (lastSessions != null && lastSessions.Count > 0)
            {
                return lastSessions[0].LengthInMillis;
            }
            return 0;
        }

        public void SetContinuedSessionLengthInMillisTo100()
        {
            if (continuedSession != null)
            {
                continuedSession.LengthInMillis = 100;
            }
        }

        public object GetContinuedSessionEndTime()
        {
            if (continuedSession != null)
            {
                return continuedSession.EndTime;
            }
            return null;
        }

        public long GetContinuedSessionAppConfigID()
        {
            if (continuedSession != null)
            {
                return continuedSession.AppConfigID;
            }
            return 0;
        }

        public long GetContinuedSessionLengthInMillis()
        {
            if (continuedSession != null)
            {
                return continuedSession.LengthInMillis;
            }
            return 0;
        }
        
        public void SetBatchToNullForTest()
        {
            batch = null;
        }
    }
}
