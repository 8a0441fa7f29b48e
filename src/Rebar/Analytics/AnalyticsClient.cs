/*
 * Sends analytics batches to the session-control server in one gzip-compressed binary POST and
 * turns the reply into a result dictionary. Send first resolves the host name on a helper thread
 * with a time limit; if that fails, no request is made at all. The body is a header written
 * uncompressed, then, inside gzip, a client timestamp, the request parameters, one summary action
 * per batch followed by its actions, and a zero terminator. ParseResponse reads the reply's
 * tagged, length-prefixed records into keys such as ErrorKey, UserIDKey and AppConfigKey. Each
 * attempt ends by closing streams and calling Disconnect, and the result is posted as a
 * notification before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Net.Cache;
using System.Threading;
using System.Net.Sockets;

using ICSharpCode.SharpZipLib.GZip;

using Rebar.Util;
using Rebar.Sauron;
using Rebar.Sauron.Util;

namespace Rebar.Analytics
{
    /// <summary>
    /// One instance runs one send at a time: a second Send while webRequest is still set throws
    /// inside the try and comes back as a client error.
    /// </summary>
    public class AnalyticsClient
    {
        /// <summary>
        /// Set to true by the constructor and passed to WriteParametersToStream on every request;
        /// nothing in this class clears it.
        /// </summary>
        private bool requestAppConfig;

        /// <summary>
        /// Guards webRequest, which both Send and the public Disconnect read and write.
        /// </summary>
        private object connectionLock = new object ();
        /// <summary>
        /// Non-null only while a request is in flight: Send claims it under the lock, and
        /// Disconnect aborts it and sets it back to null.
        /// </summary>
        private WebRequest webRequest;
        /// <summary>
        /// Newest config parsed from any response; it is kept across calls and read through
        /// GetLastAppConfig.
        /// </summary>
        private AppConfig lastAppConfig;
        private bool editorLogsAnalyticsActions;
        private readonly string serverURL = "https://" + Sauron.Sauron.HostName + "/sessionControl";
        public AnalyticsClient (bool editorLogsAnalyticsActions)
        {
            this.requestAppConfig = true;
            this.editorLogsAnalyticsActions = editorLogsAnalyticsActions;
        }
        
        /// <summary>
        /// Blocks the calling thread for the DNS wait plus the request itself. On failure the
        /// dictionary holds ErrorKey; on success it holds whatever keys ParseResponse added.
        /// </summary>
        public virtual Dictionary<string, object> Send (List<BatchSummary> batches)
        {
            // Declared outside the try so the finally block can close whichever of these were
            // opened before an exception hit.
            Stream requestStream = null;
            ExtendedDataOutputStream outputStream = null;
            ExtendedDataInputStream inputStream = null;

            Dictionary<string, object> result = new Dictionary<string, object> ();
            AnalyticsLog.D ("Client sending information to server.");
            // The lookup waits at most dnsTestMillis, which is 2000 ms.
            if (!TestDNS (Sauron.Sauron.HostName, AnalyticsClient.dnsTestMillis)) {
                // There's some problem resolving the host name. Maybe the DNS server is having a problem, or maybe the uesr left wifi or 3G signal, or some other network problem.
                // Don't even try to actually send things then, since the main thread might get held up while .NET figures this out. We can do that in another thread.
                AnalyticsLog.ErrorWhileSending (batches, "Unable to resolve host name: ", new Exception("Not even attempting to go to server "), batches);
                AddError (result, AnalyticsClient.ErrorNoConnection);
            } else {
                try
                {
                    WebRequest request = null;
                    // Throws if another send still holds webRequest; the generic catch below
                    // reports that as a client error.
                    lock (connectionLock) {
                        if (webRequest != null) { throw new Exception ("Connection already exists"); }
                        request = webRequest = WebRequest.Create (serverURL);
                    }
                    request.Method = "POST";
                    request.CachePolicy = new HttpRequestCachePolicy (HttpRequestCacheLevel.NoCacheNoStore);
                    request.ContentType = "application/octet-stream";
                    // The 5000 ms limit applies to GetRequestStream and GetResponse below.
                    request.Timeout = 5000;
                    
                    // Add the cookie for session tracking on sauron-related servers.
                    WebHeaderCollection headers = new WebHeaderCollection ();
                    // Sends the cookie stored by ParseCookie after an earlier successful reply, so
                    // consecutive requests carry the same session cookie.
                    string cookieHeader = SauronRequest.GetCookieHeader ("sauron.example");
                    if (!String.IsNullOrEmpty (cookieHeader)) {
                        headers.Set (HttpRequestHeader.Cookie, cookieHeader);
                    }
                    // Replaces the request's whole header collection, so the cookie is the only
                    // custom header set here.
                    request.Headers = headers;
                    
                    requestStream = request.GetRequestStream ();
                    // Written straight to the request stream before the gzip wrapper exists, so
                    // these header bytes go out uncompressed.
                    Sauron.Sauron.WriteSauronHeader (requestStream, 4, 3);
                    
                    GZipOutputStream gzipOutputStream = new GZipOutputStream (requestStream);
                    outputStream = new ExtendedDataOutputStream (gzipOutputStream);
                    
                    // The first value inside the compressed body is the client's current time in
                    // milliseconds.
                    outputStream.WriteLong (TimeManager.CurrentTimeMillis ());
                    
                    bool parametersSent = false;
                    // When parametersSent comes back false, all batches are skipped and only the
                    // terminator byte follows.
                    RequestParameters.Instance.WriteParametersToStream (outputStream, false, requestAppConfig, out parametersSent, true);

                    // Actually write the stuff.
                    long elapsedTimestamp = TimeManager.GetElapsedRealtime ();
                    if (parametersSent) {
                        bool debugSent = false;
                        
                        foreach (BatchSummary batchSummary in batches) {
                            // Debug string sent once per request.
                            string debugString = String.Empty;
                            // Only the first Session-type batch carries the debug text. For
                            // example, with [non-session, Session, Session], the second batch gets
                            // it and the other two get an empty string.
                            if (!debugSent && batchSummary.GetBatchType() == BatchType.Session) {
                                // Note that this will put all the debug entries accumulated since startup in the first session.  This is intentional.
                                debugSent = true;
                                debugString = GetDebugString ();
                            }
                            
                            // Every batch is preceded by its summary action, tied to the current
                            // app instance, and all actions share one elapsedTimestamp.
                            BatchSummaryAction batchSummaryAction = new BatchSummaryAction (batchSummary, ConcreteAnalytics.GetAppInstanceManager().GetCurrentAppInstance());
                            batchSummaryAction.Write (outputStream, elapsedTimestamp, false, debugString);
                            
                            // A summary whose batch is null sends only the summary action.
                            if (batchSummary.GetBatch() != null) {
                                foreach (AnalyticsAction action in batchSummary.GetBatch().GetActions()) {
                                    action.Write (outputStream, elapsedTimestamp, false, null);
                                }
                            }
                        }
                    }
                    
                    // Write terminator action.
                    outputStream.WriteByte (0);
                    
                    // Finish up request; handle response.
                    gzipOutputStream.Flush ();
                    outputStream.Flush ();
                    requestStream.Flush ();
                    
                    // Closing the gzip stream writes its trailer; the body must be complete before
                    // GetResponse is called.
                    gzipOutputStream.Close ();    
                    outputStream.Close ();
                    
                    requestStream.Close ();
                    // Nulling these tells the finally block that they are already closed.
                    requestStream = null;
                    outputStream = null;
                    
                    WebResponse response = request.GetResponse ();
                    
                    int statusCode = (int) ((HttpWebResponse) response).StatusCode;
                    long responseTime = TimeManager.GetElapsedRealtime ();
                    // For example, a 404 yields ErrorKey "Bad response code: 404".
                    if (statusCode < 200 || statusCode >= 300) {
                        AddError (result, AnalyticsClient.ErrorBadResponse + statusCode);
                    } else {
                        // The session cookie is stored only from a 2xx reply.
                        SauronRequest.ParseCookie ("sauron.example", response.Headers[HttpResponseHeader.SetCookie]);
                        inputStream = new ExtendedDataInputStream (response.GetResponseStream ());
                        // responseTime is taken right after the response arrives, so the server's
                        // clock record is paired with that moment.
                        ParseResponse (inputStream, result, responseTime, batches);
                    }
                }
                catch (WebException e) {
                    // WebException and IOException both map to ErrorNoConnection, so callers can't
                    // tell them apart by ErrorKey.
                    AnalyticsLog.ErrorWhileSending (batches, "Probably a connection error trying to submit batches: ", e, batches);
                    AddError (result, AnalyticsClient.ErrorNoConnection);
                }
                catch (IOException e)
                {
                    AnalyticsLog.ErrorWhileSending (batches, "Probably a connection error trying to submit batches: ", e, batches);
                    AddError (result, AnalyticsClient.ErrorNoConnection);
                }
                catch (Exception e)
                {
                    AnalyticsLog.ErrorWhileSending (batches, "Error trying to submit batches: ", e, batches);
                    // The text appended here is the exception's ToString, so it begins like
                    // "Client Error: System.Exception: Connection already exists".
                    AddError (result, AnalyticsClient.ErrorClient + e);
                }
                finally
                {
                    if (inputStream != null)
                    {
                        try
                        {
                            inputStream.Close();
                        }
                        catch (Exception e)
                        {
                            AnalyticsLog.ErrorWhileSending (batches, "Error closing input stream while trying to submit batches: ", e, batches);
                        }
                    }
                    // requestStream is closed directly only when no outputStream wrapper is left
                    // to close.
                    if (outputStream != null)
                    {
                        try
                        {
                            outputStream.Close();
                        }
                        catch (Exception e)
                        {
                            AnalyticsLog.ErrorWhileSending (batches, "Error closing output stream while trying to submit batches: ", e, batches);
                        }
                    }
                    else if (requestStream != null) // otherwise close underlying stream.
                    {
                        try
                        {
                            requestStream.Close();
                        }
                        catch (Exception e)
                        {
                            AnalyticsLog.ErrorWhileSending (batches, "Error closing base output stream while trying to submit batches: ", e, batches);
                        }
                    }
                    // Runs after success and failure alike and clears webRequest, so the next Send
                    // isn't rejected.
                    Disconnect ();
                }
            }

            // Posted in both branches, including the DNS-failure path, so listeners see every
            // attempt.
            NotificationCenter.DefaultCenter.PostNotification (new Notification ("SessionControlResponseNotification", null, result));
            AnalyticsLog.D ("Client disconnected, appConfigID = {0} error = {1}", result.Get ("AppConfigKey", (AppConfig) null) != null ? result.Get ("AppConfigKey", (AppConfig) null).appConfigID.ToString () : "none", result.Get ("ErrorKey", string.Empty));
            return result;
        }
        
        /// <summary>
        /// Reads records, each made of a code byte, an int length and that many payload bytes,
        /// until code 0 arrives. Each payload is read between BeginSegment and EndSegment, and
        /// unknown codes are skipped whole. A SegmentException adds an error and the loop
        /// continues. More than 100 records without an end code throws, and Send reports that as a
        /// client error.
        /// </summary>
        private void ParseResponse (ExtendedDataInputStream input, Dictionary<string, object> result, long responseTime, List<BatchSummary> batches)
        {
            int i = 0;
            for (; i < 100; i++) // don't go too far...
            {
                byte responseCode = input.ReadByte ();
                if (responseCode == AnalyticsClient.responseCodeEnd) {
                    return;
                }
                
                int length = input.ReadInt ();
                input.BeginSegment (length);
                
                try {
                    switch (responseCode) {
                        case responseCodeError: {
                            string error = input.ReadUTF ();
                            AddError (result, error);
                            input.EndSegment ();
                            break;
                        }
                        case responseCodeUserID: {
                            ulong userID = input.ReadUnsignedLong ();
                            input.EndSegment ();
    
                            // Dictionary.Add throws if the same key arrives twice. That exception
                            // isn't a SegmentException, so it reaches Send's generic catch.
                            result.Add ("UserIDKey", userID);
                            break;
                        }
                        case responseCodeAppInstanceID: {
                            ulong instanceID = input.ReadUnsignedLong ();
                            input.EndSegment ();
    
                            result.Add ("AppInstanceIDKey", instanceID);
                            break;
                        }
                        case responseCodeAppConfig: {
                            // Read into a long, so ids above int.MaxValue still fit.
                            long configID = input.ReadUnsignedInt ();
                            // The rest of the segment is config data. For example, a length of 20
                            // gives a 4-byte id and 16 data bytes.
                            byte[] data = new byte[input.GetSegmentLengthRemaining ()];
                            input.ReadFully (data);
                            input.EndSegment ();
    
                            AppConfig appConfigResponse = new AppConfig (configID, data);
    
                            result.Add ("AppConfigKey", appConfigResponse);
                            // Overwrites the previous config even when the new one came from the
                            // unit-test path.
                            lastAppConfig = appConfigResponse;
                            break;
                        }
                        case responseCodeCurrentTime: {
                            long timestamp = input.ReadLong ();
                            input.EndSegment ();
                            TimeManager.Instance.SetReceivedTimestampFromServer (timestamp, responseTime, "analytics");
                            break;
                        }
                        case responseCodeAnalyticsUnavailable: {
                            int reason = input.ReadInt ();
                            input.EndSegment ();
                            result.Add ("AnalyticsUnavailableKey", reason);
                            break;
                        }
                        case responseCodeSNSResult: {
                            string resultStringJSON = input.ReadUTF ();
                            input.EndSegment ();
                            result.Add ("SNSResultKey", resultStringJSON);
                            break;
                        }

                        default: {
                            // Unknown codes consume their whole payload so that the next code byte
                            // lines up.
                            input.SkipToEndOfSegment ();
                            input.EndSegment ();
                            break;
                        }
                    }
                } catch (SegmentException e) {
                    AnalyticsLog.ErrorWhileSending (batches, "Error reading response: ", e, responseCode);
                    AddError (result, "Error reading response: " + responseCode);
                }
            }
            throw new Exception ("More than 100 responses");
        }
        
        /// <summary>
        /// Joins errors with CRLF so that none is lost: adding "A" and then "B" leaves "A\r\nB".
        /// </summary>
        private static void AddError (Dictionary<string, object> result, string error)
        {
            string oldError = result.Get ("ErrorKey", (string) null);
            result.Put ("ErrorKey", oldError != null ? oldError + "\r\n" + error : error);
        }
        
        private string GetDebugString () {
            string debugString = string.Empty;
            List<ConcreteDebug> debugList = ConcreteDebug.GetDebugForCategory ("Analytics");
            // A null list gives an empty string, as does a list with no entries.
            if (debugList != null) {
                foreach (ConcreteDebug d in debugList) {
                    debugString += d.GetEntriesToReportToServer ();
                }
            }
            return debugString;
        }
        
        /// <summary>
        /// Abort failures are ignored, and webRequest is cleared either way. Calling it while Send
        /// is running aborts that request, which then surfaces in Send as a WebException.
        /// </summary>
        public void Disconnect ()
        {
            lock (connectionLock) {
                if (webRequest != null) {
                    try {
                        webRequest.Abort ();
                    } catch (Exception) {
                        // don't care.
                    }
                    webRequest = null;
                }
            }
        }

        /// <summary>
        /// Returns null until some response has carried an app config.
        /// </summary>
        public AppConfig GetLastAppConfig()
        {
            return lastAppConfig;
        }
        
        /// <summary>
        /// If the lookup hasn't finished within millisToWait, Get still returns null and the result
        /// is false; the worker thread is not stopped. Any exception also gives false.
        /// </summary>
        private static bool TestDNS (string hostname, long millisToWait)
        {
            try {
                DNSResolver resolver = new DNSResolver (hostname);
                Thread thread = new Thread (DNSResolver.Run);
                thread.Start (resolver);
                thread.Join ((int) millisToWait);
                IPHostEntry entry = resolver.Get ();
                return (entry != null);
            } catch (Exception) {
                return false;
            }
        }
        
        /// <summary>
        /// Passes the lookup result from the worker thread to the waiting one, with a lock around
        /// each read and write of hostEntry.
        /// </summary>
        class DNSResolver {
            private string domain;
            private IPHostEntry hostEntry;
            private object lockObject = new object ();
            public DNSResolver (string domain)
            {
                this.domain = domain;
            }
            
            /// <summary>
            /// Takes object because the parameterized Thread start passes its argument as object. A
            /// failed lookup leaves hostEntry null, which TestDNS reads as failure.
            /// </summary>
            public static void Run (object dnsResolverAsObject)
            {
                DNSResolver resolver = dnsResolverAsObject as DNSResolver;
                try {
                    IPHostEntry entry = Dns.GetHostEntry (resolver.domain);
                    resolver.Set (entry);
                } catch (Exception) { }
            }
            
            public void Set (IPHostEntry entry)
            {
                lock (lockObject) {
                    hostEntry = entry;
                }
            }
            
            public IPHostEntry Get () {
                lock (lockObject) {
                    return hostEntry;
                }
            }
        }
        
        /// <summary>
        /// Feeds a canned response through ParseResponse and discards the dictionary, so effects
        /// show only through lastAppConfig and TimeManager.
        /// </summary>
        internal void UnitTestFakeServerSendWithTimestamp (ExtendedDataInputStream fakeServerResponse, long fakeResponseTime)
        {
            Dictionary<string, object> result = new Dictionary<string, object> ();
            ParseResponse (fakeServerResponse, result, fakeResponseTime, new List<BatchSummary>());
        }
        
        private const long dnsTestMillis = 2000;
        
        /// <summary>
        /// Record codes read by ParseResponse; 0 ends the response.
        /// </summary>
        private const int responseCodeEnd = 0;
        private const int responseCodeError = 1;
        private const int responseCodeUserID = 2;
        private const int responseCodeAppInstanceID = 3;
        private const int responseCodeAppConfig = 4;
        private const int responseCodeCurrentTime = 5;
        private const int responseCodeAnalyticsUnavailable = 6;
        private const int responseCodeSNSResult = 7;
        
        /// <summary>
        /// Prefixes that callers can match against ErrorKey; the bad-response and client forms get
        /// a detail appended.
        /// </summary>
        public const string ErrorBadResponse = "Bad response code: ";
        public const string ErrorNoConnection = "No Connection";
        public const string ErrorClient = "Client Error: ";
    }
}
