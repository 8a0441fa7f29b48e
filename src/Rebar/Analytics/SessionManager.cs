/*
 * Tracks app sessions across creation, resume, pause and destruction. Each transition becomes a
 * session action that is added to the AnalyticsQueue, and the queue is then marked dirty. The
 * current session, the total of ended sessions' time and up to five recent sessions are kept in
 * three files under SaveUtil.PersistentDataPath. Each file starts with version int 1, and each
 * stored value is guarded by a checksum. The constructor loads all three before any lifecycle
 * call. A resume within 30 seconds of the last recorded time continues the current session, while
 * a longer gap ends it and starts a new one.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using System.IO;

namespace Rebar.Analytics
{
    /// <summary>
    /// Manages the current session and puts events in the queue when a session starts, ends, or is paused/resumed.
    /// </summary>
    public class SessionManager
    {
        /// <summary>
        /// Compared as newSessionDelaySeconds * 1000 against elapsed-realtime milliseconds in
        /// AppResumed.
        /// </summary>
        private const int newSessionDelaySeconds = 30;
        /// <summary>
        /// Minimum spacing between session saves triggered by UpdateLatestTime. It is also the
        /// delay argument passed when that save is posted.
        /// </summary>
        private const int saveTimeDelaySeconds = 15;

        private const string sessionFile = "session.csd";
        private const string totalSessionTimeFile = "sessionTime.csd";
        private const string lastSessionsFile = "sessionEvents.csd";

        /// <summary>
        /// Cap on lastSessions. AddSessionToLastSessions drops the oldest entry once the count goes
        /// past it.
        /// </summary>
        private const int maxSavedSessions = 5;

        private AnalyticsQueue queue;
        private Session currentSession;

        /// <summary>
        /// Sum of LengthInMillis over ended sessions only. GetTotalSessionMillis adds the current
        /// session on top.
        /// </summary>
        private long totalSessionMillis;

        private object lockObject = new object();
        /// <summary>
        /// Elapsed-realtime milliseconds of the last successful SaveCurrentSession. The deferred
        /// save in UpdateLatestTime reads it to skip saves that come too soon.
        /// </summary>
        private long lastSave;

        /// <summary>
        /// True while a deferred save is posted, so repeated UpdateLatestTime calls post at most
        /// one at a time.
        /// </summary>
        private bool saveScheduled;

        /// <summary>
        /// Recent sessions, oldest first. New ones are appended at the end, and the Find methods
        /// walk from the end.
        /// </summary>
        private List<Session> lastSessions;
        /// <summary>
        /// LoadCurrentSession may return null. When that happens, AppResumed and AppPaused log it
        /// and start a new session.
        /// </summary>
        public SessionManager(AnalyticsQueue queue)
        {
            this.queue = queue;
            this.lastSessions = new List<Session>();
            LoadLastSessions();
            this.currentSession = LoadCurrentSession();
            LoadTotalSessionTime();
        }

        public Session GetCurrentSession()
        {
            return currentSession;
        }

        /// <summary>
        /// An unfinished previous session is ended at its LatestTime rather than now, so the time
        /// until this launch is not added to its length.
        /// </summary>
        public void AppCreated()
        {
            Session session = currentSession;

            if (session != null && session.EndTime == null)
            {
                if (session.LatestTime != null)
                {
                    try
                    {
                        // Exceptions are caught so that a bad restored session still lets the new
                        // session below start.
                        EndSession(session, session.LatestTime);
                    }
                    catch(Exception e)
                    {
                        AnalyticsLog.E("Exception while trying to End Session in AppCreated.", false, e, session);
                    }
                }
                else
                {
                    AnalyticsLog.E("Previous session not backgrounded: {0}", false, new Exception("Previous session not backgrounded"), session);
                }
            }

            currentSession = null;

            NewSession(Timestamp.NewElapsedRealtimeTimestamp());
        }

        public void AppResumed()
        {
            Timestamp now = Timestamp.NewElapsedRealtimeTimestamp();

            if (currentSession == null)
            {
                AnalyticsLog.E("No current session on app resume", false, new Exception("No current session on app resume"));
                NewSession(now);
                return;
            }

            // Example: LatestTime 100000 and now 125000 give a gap of 25000, which is at most
            // 30000, so the session resumes. At now 140000 the gap is 40000 and a new session
            // starts. A null or zero LatestTime also resumes, because no gap can be measured.
            if (currentSession.LatestTime == null || currentSession.LatestTime.ElapsedRealtimeTimestamp == 0 ||
                now.ElapsedRealtimeTimestamp - currentSession.LatestTime.ElapsedRealtimeTimestamp <= newSessionDelaySeconds * 1000)
            {
                // Marks the start of an active stretch that AppPaused or EndSession later adds to
                // LengthInMillis.
                currentSession.ResumedTimestamp = now.ElapsedRealtimeTimestamp;
                currentSession.LatestTime = now;

                ResumeSessionAction action = new ResumeSessionAction(ConcreteAnalytics.GetAppInstanceManager().GetCurrentAppInstance());
                action.SetTimestamp(now);
                AddSessionToLastSessions(currentSession);
                queue.Add(action);
                queue.SetQueueDirty();
            }
            else
            {
                // The old session ends at its last recorded time, so the long background gap is
                // not counted in its length.
                EndSession(currentSession, currentSession.LatestTime);
                NewSession(now);
            }
        }

        /// <summary>
        /// Called every time timing is recorded.  Schedules a save of the session 15 seconds from now, skipped if the session was saved within the last 15 seconds.
        /// </summary>
        public void UpdateLatestTime(Timestamp latestTime)
        {
            // With no current session, the time is dropped and no save is posted.
            if (currentSession != null)
            {
                currentSession.LatestTime = latestTime;
                lock (lockObject)
                {
                    if (saveScheduled)
                        return; //already scheduled so get out and wait.
                    saveScheduled = true;
                    ThreadingUtil.Instance.RunOnUnityMainThread(delegate
                        {
                            lock (lockObject)
                            {
                                // Cleared before the throttle check, so even a skipped save lets
                                // the next UpdateLatestTime post again.
                                saveScheduled = false;
                                if (TimeManager.GetElapsedRealtime() - lastSave < saveTimeDelaySeconds * 1000 )
                                    return;
                            }
                            // Runs outside the lock and reads the currentSession field when it
                            // executes, not when it was posted.
                            SaveCurrentSession(currentSession);
                        }, saveTimeDelaySeconds);
                    
                }

            }
        }

        /// <summary>
        /// Called when the app goes into the background.
        /// </summary>
        public void AppPaused()
        {
            Timestamp now = Timestamp.NewElapsedRealtimeTimestamp();

            if (currentSession == null)
            {
                AnalyticsLog.E("No current session on app pause", false, new Exception("No current session on app pause"));
                // NewSession sets currentSession, so the rest of this method works on the new
                // session.
                NewSession(now);
            }
            currentSession.LatestTime = now;

            // Example: resumed at 50000 and paused at 80000 adds 30000 ms. A zero
            // ResumedTimestamp, or one not earlier than now, adds nothing and is logged.
            if (currentSession.ResumedTimestamp > 0 && currentSession.ResumedTimestamp < now.ElapsedRealtimeTimestamp)
            {
                currentSession.LengthInMillis += (int) (now.ElapsedRealtimeTimestamp - currentSession.ResumedTimestamp);
            }
            else
            {
                AnalyticsLog.E("Invalid resumedTimestamp on appPaused: {0}", false, new Exception("Invalid resumedTimestamp on appPaused"), currentSession.ResumedTimestamp);
            }
            // Zeroing marks this stretch as counted, so a later EndSession does not add it a
            // second time.
            currentSession.ResumedTimestamp = 0;

            SaveCurrentSession(currentSession);
            // Whole seconds by integer division: 30000 ms gives 30, and 1999 ms gives 1.
            BackgroundSessionAction action = new BackgroundSessionAction(
                  currentSession.LengthInMillis / 1000, ConcreteAnalytics.GetAppInstanceManager().GetCurrentAppInstance());  // secondsSinceLast   
            action.SetTimestamp(now);
            AddSessionToLastSessions(currentSession);
            queue.Add(action);
            queue.SetQueueDirty();
        }

        /// <summary>
        /// Called when the app is destroyed
        /// </summary>
        public void AppDestroyed()
        {
            if (currentSession == null)
            {
                AnalyticsLog.E("No current session on app destroy", false, new Exception("No current session on app destroy"));
                return;
            }

            // LatestTime is normally the pause time set by AppPaused. The session therefore ends
            // where it went to the background, not at destruction.
            Timestamp backgroundedTime = currentSession.LatestTime;
            if (backgroundedTime == null)
            {
                backgroundedTime = Timestamp.NewElapsedRealtimeTimestamp();
                AnalyticsLog.E("No backgroundedTime on app destroy", false, new Exception("No backgroundedTime on app destroy"));
            }
            EndSession(currentSession, backgroundedTime);
        }

        /// <summary>
        /// Called when starting a new app or starting a new session after an existing one was backgrounded for 30 seconds. 
        /// This is not called when the app came from the background and the session needs to be resumed.
        /// </summary>
        private void NewSession(Timestamp startTimestamp)
        {
            AppInstance appInstance = ConcreteAnalytics.GetAppInstanceManager().GetCurrentAppInstance();

            Session session = new Session(appInstance);
            session.AppSessionID = Session.NewAppSessionID();
            session.StartTime = startTimestamp;
            // The start time doubles as the first resume point, so the first active stretch is
            // counted on pause or end.
            session.ResumedTimestamp = startTimestamp.ElapsedRealtimeTimestamp;
            session.LatestTime = startTimestamp;

            StartSessionAction action = new StartSessionAction(session.AppSessionID, appInstance);

            // Becomes current before it is recorded and saved, so the saved file and the recent
            // list hold the new session.
            currentSession = session;
            AddSessionToLastSessions(currentSession);
            SaveCurrentSession(currentSession);

            queue.Add(action);
            queue.SetQueueDirty();

            // SetAppConfigAction is queued right after StartSessionAction only when a nonzero app
            // config ID is known.
            if (RequestParameters.Instance != null && RequestParameters.Instance.AppConfigID != 0)
            {
                queue.Add(new SetAppConfigAction(RequestParameters.Instance.AppConfigID, appInstance));
            }
        }

        /// <summary>
        /// Called by AppCreated for an unfinished previous session, by AppResumed after a long background period, and by AppDestroyed.
        /// </summary>
        private void EndSession(Session session, Timestamp endTimestamp)
        {
            session.EndTime = endTimestamp;
            // AppPaused zeroes ResumedTimestamp, so a nonzero value means the last stretch has
            // not been counted yet.
            if (session.ResumedTimestamp > 0 && endTimestamp.ElapsedRealtimeTimestamp > session.ResumedTimestamp)
            {
                session.LengthInMillis += (int) (endTimestamp.ElapsedRealtimeTimestamp - session.ResumedTimestamp);
            }
            session.ResumedTimestamp = 0;

            // Adds the session's full length to the stored total and rewrites that file on every
            // end.
            IncrementTotalSessionMillis(session.LengthInMillis);

            EndSessionAction action = new EndSessionAction(session.LengthInMillis / 1000, session.AppInstance);  // secondsSinceLast
            action.SetTimestamp(endTimestamp);
            AddSessionToLastSessions(session);
            queue.Add(action);
            queue.SetQueueDirty();

            // Saved after EndTime and the final length are set on the session.
            SaveCurrentSession(session);
        }

        /// <summary>
        /// File layout: int version 1, unsigned app session ID, rest of the session bytes, long
        /// checksum. Returns null on a missing file, wrong version, zero app session ID, failed
        /// checksum or read error.
        /// </summary>
        private static Session LoadCurrentSession()
        {
            string filePath = Path.Combine(SaveUtil.PersistentDataPath(), sessionFile);

            if (File.Exists(filePath))
            {
                byte[] data = File.ReadAllBytes(filePath);

                if (data != null)
                {
                    try
                    {
                        ExtendedDataInputStream stream = new ExtendedDataInputStream(new MemoryStream(data));

                        int version = stream.ReadInt();
                        if (version != 1)
                        {
                            AnalyticsLog.E("Invalid session data version: {0}", false, new Exception("Invalid session data version"), version);
                            return null;
                        }
                        long appSessionID = stream.ReadUnsignedInt();
                        // A zero app session ID is what SaveCurrentSession writes for a null session.
                        if (appSessionID <= 0)
                            return null;
                        
                        Session session = new Session(ConcreteAnalytics.GetAppInstanceManager().GetCurrentAppInstance());
                        // Read receives the ID already taken from the stream and returns a handle.
                        // Check turns that handle into a value, which must equal the trailing
                        // long.
                        object sessionHandle = session.Read(appSessionID, stream, true, false);
                        if (session.Check(sessionHandle) != stream.ReadLong())
                        {
                            AnalyticsLog.E("session checksum failed: {0}", false, new Exception("session checksum failed"), session);
                            return null;
                        }
                        return session;
                    }
                    catch (Exception e)
                    {
                        AnalyticsLog.E("Unable to read info from session file", false, e);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Failures are logged and swallowed. lastSave is set only after a successful write, so a
        /// failed save does not hold back the next deferred one.
        /// </summary>
        private void SaveCurrentSession(Session session)
        {
            try
            {
                MemoryStream ms = new MemoryStream(32);
                ExtendedDataOutputStream stream = new ExtendedDataOutputStream(ms);

                // Version 1 must match the check in LoadCurrentSession.
                stream.WriteInt(1);

                if (session != null)
                {
                    long now = TimeManager.GetElapsedRealtime();
                    object handle = session.Write(stream, now, true, false, true);
                    stream.WriteLong(session.Check(handle));
                }
                else
                {
                    // A zero app session ID marks that no session is saved; LoadCurrentSession
                    // reads it back as null.
                    stream.WriteUnsignedInt(0);
                }

                stream.Flush();

                string filePath = Path.Combine(SaveUtil.PersistentDataPath(), sessionFile);
                SaveUtil.WriteAllBytes(filePath, ms.ToArray());
                lastSave = TimeManager.GetElapsedRealtime();
            }
            catch (Exception e)
            {
                AnalyticsLog.E("Unable to save session file", false, e);
            }
        }

        /// <summary>
        /// A wrong version or a read error resets the total to 0. A checksum mismatch is only
        /// logged, and the value read is kept.
        /// </summary>
        private void LoadTotalSessionTime()
        {
            string filePath = Path.Combine(SaveUtil.PersistentDataPath(), totalSessionTimeFile);

            if (File.Exists(filePath))
            {
                byte[] data = File.ReadAllBytes(filePath);

                if (data != null)
                {
                    try
                    {
                        ExtendedDataInputStream stream = new ExtendedDataInputStream(new MemoryStream(data));
                        int version = stream.ReadInt();
                        if (version != 1)
                        {
                            AnalyticsLog.E("Invalid sessionTime data version: {0}", false, new Exception("Invalid sessionTime data version"), version);
                            totalSessionMillis = 0;
                            return;
                        }

                        totalSessionMillis = stream.ReadLong();

                        if (stream.ReadLong() != CheckTotalSessionMillis())
                        {
                            AnalyticsLog.E("sessionTime checksum failed: {0}", false, new Exception("sessionTime checksum failed"), totalSessionMillis);
                        }
                    }
                    catch (Exception e)
                    {
                        AnalyticsLog.E("Unable to read info from sessionTime file", false, e);
                        totalSessionMillis = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the in-memory total first, then rewrites the file as version, total and
        /// checksum. A write failure leaves the in-memory total increased.
        /// </summary>
        private void IncrementTotalSessionMillis(int millisIncrement)
        {
            totalSessionMillis += millisIncrement;

            try
            {
                MemoryStream ms = new MemoryStream(32);
                ExtendedDataOutputStream stream = new ExtendedDataOutputStream(ms);
                stream.WriteInt(1);
                stream.WriteLong(totalSessionMillis);
                stream.WriteLong(CheckTotalSessionMillis());
                stream.Flush();
                string filePath = Path.Combine(SaveUtil.PersistentDataPath(), totalSessionTimeFile);
                SaveUtil.WriteAllBytes(filePath, ms.ToArray());
            }
            catch (Exception e)
            {
                AnalyticsLog.E("Unable to save session time file", false, e);
            }
        }

        /// <summary>
        /// Example: 1000 gives 500 + 142 + 10 = 652.
        /// </summary>
        private long CheckTotalSessionMillis()
        {
            return totalSessionMillis / 2 + totalSessionMillis / 7 + totalSessionMillis % 11;
        }

        // Returns the time in session mode, not in background. Includes time in the current sessions.
        public long GetTotalSessionMillis()
        {
            // Adds whatever the current session reports to the total of ended sessions.
            return totalSessionMillis + (currentSession == null ? 0 : currentSession.getTotalSessionMillis());
        }

        private void AddSessionToLastSessions(Session session)
        {
            // Only the newest entry is compared, so back-to-back calls for the same session store
            // it once. A session seen again after another one was added is appended again.
            if (lastSessions.Count > 0 && lastSessions[lastSessions.Count - 1].Equals(session))
            {
                // Already added; don't need to save again.
                return;
            }

            lastSessions.Add(session);  
            if (lastSessions.Count > maxSavedSessions)
            {
                // Example: adding a sixth distinct session makes the count 6, which exceeds 5, so
                // index 0, the oldest, is removed.
                lastSessions.RemoveAt(0);
            }
            // The whole list is rewritten on every addition.
            SaveLastSessions();
        }

        private void LoadLastSessions()
        {
            string filePath = Path.Combine(SaveUtil.PersistentDataPath(), lastSessionsFile);

            if (!File.Exists(filePath))
                return;

            // A missing or unreadable file leaves lastSessions as it was, empty when called from
            // the constructor.
            byte[] data = File.ReadAllBytes(filePath);

            if (data == null)
                return;

            try
            {
                ExtendedDataInputStream stream = new ExtendedDataInputStream(new MemoryStream(data));
                int version = stream.ReadInt();
                if (version != 1)
                {
                    AnalyticsLog.E("Invalid session lifecycle version: {0}", false, new Exception("Invalid session lifecycle version"), version);
                    return;
                }

                // Reading stops at the first zero app session ID or failed checksum; sessions read
                // before that point are kept.
                int size = stream.ReadInt();
                for (int i = 0; i < size; i++)
                {
                    long appSessionID = stream.ReadUnsignedInt();
                    if (appSessionID <= 0)
                        break;

                    Session session = new Session(ConcreteAnalytics.GetAppInstanceManager().GetCurrentAppInstance());
                    object sessionHandle = session.Read(appSessionID, stream, true, false);
                    if (session.Check(sessionHandle) != stream.ReadLong())
                    {
                        AnalyticsLog.E("session checksum failed: {0}", false, new Exception("session checksum failed"), session);
                        break;
                    }
                    lastSessions.Add(session);
                }
            }
            catch (Exception e)
            {
                AnalyticsLog.E("Unable to read info from session lifecycle file", false, e);
            }
        }

        private void SaveLastSessions()
        {
            try
            {
                MemoryStream ms = new MemoryStream(32);
                ExtendedDataOutputStream stream = new ExtendedDataOutputStream(ms);

                stream.WriteInt(1);
                long now = TimeManager.GetElapsedRealtime();

                // The count comes first because LoadLastSessions reads it to size its loop.
                stream.WriteInt(lastSessions.Count);
                foreach (Session session in lastSessions)
                {
                    object sessionHandle = session.Write(stream, now, true, false, true);
                    stream.WriteLong(session.Check(sessionHandle));
                }

                stream.Flush();

                string filePath = Path.Combine(SaveUtil.PersistentDataPath(), lastSessionsFile);
                SaveUtil.WriteAllBytes(filePath, ms.ToArray());
            }
            catch (Exception e)
            {
                AnalyticsLog.E("Unable to save session lifecycle file", false, e);
            }
        }

        /// <summary>
        /// Searches newest first for a session with the same app instance and app session ID whose
        /// start and end are both at or before the given start time. Sessions with a missing time,
        /// or a TimeType different from the given timestamp's, are skipped. Returns null when none
        /// fits.
        /// </summary>
        public Session FindMatchingSessionForStartAction(AppInstance requiredAppInstance, long requiredSessionID, Timestamp startSessionStartTime)
        {
            for (int i = lastSessions.Count - 1; i >= 0; i--)
            {
                Session session = lastSessions[i];

                if (session.StartTime == null || session.EndTime == null ||
                    session.StartTime.TimeType != startSessionStartTime.TimeType || session.EndTime.TimeType != startSessionStartTime.TimeType)
                {
                    // Old apps generate server-tagged events, which don't match elapsed-realtime.
                    continue;
                }

                if (session.AppInstance.Matches(requiredAppInstance) && session.AppSessionID == requiredSessionID &&
                    session.StartTime.TimestampMillis <= startSessionStartTime.TimestampMillis && session.EndTime.TimestampMillis <= startSessionStartTime.TimestampMillis)
                {
                    return session;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches newest first for a session of the same app instance whose start and end enclose
        /// the action time, both bounds inclusive. Returns null when none fits.
        /// </summary>
        public Session FindMatchingSessionForNoSessionOpen(AppInstance requiredAppInstance, Timestamp actionTimestamp)
        {
            for (int i = lastSessions.Count - 1; i >= 0; i--)
            {
                Session session = lastSessions[i];

                if (session.StartTime == null || session.EndTime == null ||
                    session.StartTime.TimeType != actionTimestamp.TimeType || session.EndTime.TimeType != actionTimestamp.TimeType)
                {
                    // Old apps generate server-tagged events, which don't match elapsed-realtime.
                    continue;
                }

                if (session.AppInstance.Matches(requiredAppInstance) && session.StartTime.TimestampMillis <= actionTimestamp.TimestampMillis && session.EndTime.TimestampMillis >= actionTimestamp.TimestampMillis)
                {
                    return session;
                }
            }
            return null;
        }
    }
}
