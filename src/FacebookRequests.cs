/*
 * Fetches the signed-in user's Facebook app requests and turns each into a Request. Each Request
 * holds the sender plus the tournament ID and version decoded from the request's JSON data field.
 * Requests that carry neither value are deleted. The callback receives the surviving list, or null
 * when unauthenticated or when the response is an error or lacks data.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Rebar.Util;
using Rebar.Saving;


public class FacebookRequests {
    public class Request {
        public long TournamentID;
        public FacebookFriendsList.Friend From;
        public string ID;
        /// <summary>
        /// Comes from the v key of the request's data, and is 0 when absent.
        /// </summary>
        public int RequestVersion;


        public Request(string requestID, int version, long tournamentID, FacebookFriendsList.Friend sender)
        {
            RequestVersion = version;
            ID = requestID;
            TournamentID = tournamentID;
            From = sender;
        }

        /// <summary>
        /// Sends a DELETE for this request ID without reporting back; failures are only logged.
        /// </summary>
        public void Delete()
        {
            FB.API(ID, HttpMethod.DELETE, delegate (IGraphResult result) 
            {
                if (!string.IsNullOrEmpty(result.Error)) {
                    UnityEngine.Debug.LogError("Error deleting request: " + result.Error);
                }
            });
        }
    }

    public static void GetRequests(Action<List<Request>> callback)
    {
        // A null callback returns before any request is made.
        if (callback == null) {
            return;
        }
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated) {
            callback.Invoke(null);
            return;
        }
        FB.API("/me/apprequests", HttpMethod.GET, delegate (IGraphResult graphResult) 
        {
            if (!string.IsNullOrEmpty(graphResult.Error)) {
                UnityEngine.Debug.LogError("Error fetching requests: " + graphResult.Error);
                callback.Invoke(null);
                return;
            }
            IDictionary<string, object> result = graphResult.ResultDictionary;
            if (result == null) {
                UnityEngine.Debug.LogError("No results from FB.API: " + graphResult.RawResult);
                callback.Invoke(null);
                return;
            }
            List<object> data = result.Get("data", (List<object>)null);
            if (data == null) {
                UnityEngine.Debug.LogError("No data in apprequests request result: " + graphResult.RawResult);
                callback.Invoke(null);
                return;
            }
            List<Request> requests = new List<Request>();
            foreach(object rowObj in data) {
                // Only rows that are exactly Dictionary<string, object> are used; anything else is
                // logged and skipped.
                var row = rowObj as Dictionary<string, object>;
                if (row == null) {
                    UnityEngine.Debug.LogWarning("Data contained something that was not a dictionary: " + rowObj);
                    continue;
                }

                // The request's data field is a JSON string holding trn (the tournament) and v;
                // both default to 0 when missing.
                string rawData = row.Get("data", string.Empty);
                Dictionary<string, object> Parsed = null;
                if (rawData != null) {
                    var json = JSONObject.Parse(rawData);
                    if (json != null) {
                        Parsed = json.ToDictionary();
                    }
                }

                long tournament = Parsed.Get("trn", (long)0);                      //Tournament
                int version = Parsed.Get("v", 0);                                  //Challenge

                var sender = row.Get("from", (Dictionary<string, object>)null);    //Person who created request
                // Missing sender fields fall back to the name "a friend" and the ID 0.
                string senderName = sender.Get("name", "a friend");
                string senderID = sender.Get("id", "0");

                string requestID = row.Get("id", "0");
                Request r = new Request(requestID, version, tournament, new FacebookFriendsList.Friend(senderName, senderID));
                // A request with both values zero is deleted on the server and left out of the
                // result, so the list can come back empty.
                if (tournament == 0 && version == 0) {
                    UnityEngine.Debug.LogWarning("Apprequest has no data or invalid data (" + rawData + ")");
                    r.Delete();
                } else {
                    requests.Add(r);
                }
            }
            callback.Invoke(requests);
        });
    }
}
