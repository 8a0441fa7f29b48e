// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, AccessToken and the result classes of
// the interfaces in src/Facebook/Unity. A sign-in service without Facebook: login answers "cancelled"
// unless a test has logged a user in with FB.TestLogIn; graph calls end with an error result and app requests
// are cancelled. For the user a test logged in (with the friends it names), the graph answers from what it holds:
// "/me" (id and name), "/me/permissions" (GET; DELETE revokes them all and with them the app's token, as Facebook
// does, or one by name), "/me/friends" (a page by limit and offset or __after_id, with the next page's link while
// friends remain), "/me/apprequests" (the requests the user's friends sent, FB.TestReceiveRequest) and a request's
// DELETE, and a user's picture (a blank texture of the size asked); AppRequest sends to those
// friends (those named, else all, up to the maximum) and answers with the request's ID.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		private static string userName;
		/// <summary>The test user's friends (ID and name, in the order /me/friends lists them), the app requests they sent the user, and the user's permissions with their status.</summary>
		private static List<KeyValuePair<string, string>> friends = new List<KeyValuePair<string, string>>();
		private static List<Dictionary<string, object>> requests = new List<Dictionary<string, object>>();
		private static Dictionary<string, string> permissions = new Dictionary<string, string>();
		/// <summary>The token whose app authorization the user revoked: graph calls with it fail.</summary>
		private static AccessToken revokedToken;
		private static int lastRequestId;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>Test hook: a user is logged in, as after a granted login dialog.</summary>
		public static void TestLogIn(string userId, string name, IEnumerable<string> permissions, DateTime expirationTime, IDictionary<string, string> friends = null)
		{
			userName = name;
			AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), userId, expirationTime, permissions);
			FB.permissions = AccessToken.CurrentAccessToken.Permissions.ToDictionary(p => p, p => "granted");
			FB.friends = friends == null ? new List<KeyValuePair<string, string>>() : friends.ToList();
			requests.Clear();
		}

		/// <summary>Test hook: a friend of the logged-in user sends them an app request carrying data; answers its ID.</summary>
		public static string TestReceiveRequest(string friendId, string message, string data)
		{
			var friend = friends.First(f => f.Key == friendId);
			string id = (++lastRequestId).ToString() + "_" + AccessToken.CurrentAccessToken.UserId;
			requests.Add(new Dictionary<string, object>
			{
				{ "id", id }, { "message", message }, { "data", data }, { "created_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+0000") },
				{ "from", new Dictionary<string, object> { { "id", friend.Key }, { "name", friend.Value } } },
				{ "to", new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", userName } } },
			});
			return id;
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		/// <summary>Install tracking and app events are accepted and dropped.</summary>
		public static void ActivateApp() { }

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
				callback(IsLoggedIn ? new LoginResult(AccessToken.CurrentAccessToken) : new LoginResult(null) { Cancelled = true, RawResult = "{\"cancelled\":true}" });
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			userName = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var result = new GraphResult();
			string[] parts = query.Split('?');
			string path = parts[0].Trim('/');
			var args = parts.Length < 2 ? new Dictionary<string, string>() : parts[1].Split('&').Select(a => a.Split('=')).ToDictionary(a => a[0], a => a.Length > 1 ? Uri.UnescapeDataString(a[1]) : string.Empty);
			string[] segments = path.Split('/');
			if (!IsLoggedIn)
				result.Error = "400 Bad Request: An active access token must be used to query information about the current user.";
			else if (AccessToken.CurrentAccessToken == revokedToken)
				result.Error = "400 Bad Request: Error validating access token: The user has not authorized application.";
			else if (path == "me" && method == HttpMethod.GET)
				result.ResultDictionary = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", userName } };
			else if (path == "me/permissions" && method == HttpMethod.GET)
				result.ResultDictionary = Data(permissions.Select(p => new Dictionary<string, object> { { "permission", p.Key }, { "status", p.Value } }));
			else if (path == "me/permissions" && method == HttpMethod.DELETE)
			{
				// the app is no longer authorized: its token is dead, as after Facebook's revoke
				permissions.Clear();
				revokedToken = AccessToken.CurrentAccessToken;
				result.ResultDictionary = new Dictionary<string, object> { { "success", true } };
			}
			else if (segments.Length == 3 && segments[0] == "me" && segments[1] == "permissions" && method == HttpMethod.DELETE && permissions.ContainsKey(segments[2]))
			{
				permissions[segments[2]] = "declined";
				result.ResultDictionary = new Dictionary<string, object> { { "success", true } };
			}
			else if (path == "me/friends" && method == HttpMethod.GET)
				result.ResultDictionary = FriendsPage(args);
			else if (path == "me/apprequests" && method == HttpMethod.GET)
				result.ResultDictionary = Data(requests);
			else if (segments.Length == 1 && method == HttpMethod.DELETE && requests.Any(r => (string)r["id"] == path))
			{
				requests.RemoveAll(r => (string)r["id"] == path);
				result.ResultDictionary = new Dictionary<string, object> { { "success", true } };
			}
			else if (segments.Length == 2 && segments[1] == "picture" && method == HttpMethod.GET)
			{
				// a blank picture of the size asked (Facebook's default is 50 by 50), as Facebook has one for every user
				int width, height;
				result.Texture = new Texture2D(int.TryParse(args.GetValueOrDefault("width"), out width) && width > 0 ? width : 50, int.TryParse(args.GetValueOrDefault("height"), out height) && height > 0 ? height : 50);
			}
			else
				result.Error = "400 Bad Request: (#100) Unsupported " + method + " request: " + query;
			if (result.ResultDictionary != null)
				result.RawResult = System.Text.Json.JsonSerializer.Serialize(result.ResultDictionary);
			if (callback != null)
				callback(result);
		}

		private static Dictionary<string, object> Data(IEnumerable<Dictionary<string, object>> rows)
		{
			return new Dictionary<string, object> { { "data", rows.Cast<object>().ToList() } };
		}

		/// <summary>A page of the user's friends from the offset (or after the friend __after_id names); while more remain, paging names the next.</summary>
		private static Dictionary<string, object> FriendsPage(Dictionary<string, string> args)
		{
			int limit, offset;
			if (!int.TryParse(args.GetValueOrDefault("limit"), out limit) || limit <= 0)
				limit = 25;
			int.TryParse(args.GetValueOrDefault("offset"), out offset);
			offset = args.ContainsKey("__after_id") ? friends.FindIndex(f => f.Key == args["__after_id"]) + 1 : Math.Max(0, offset);
			var page = friends.Skip(offset).Take(limit).ToList();
			var result = Data(page.Select(f => new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } }));
			var paging = new Dictionary<string, object>();
			if (offset + page.Count < friends.Count)
				paging["next"] = "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/friends?limit=" + limit + "&offset=" + (offset + page.Count) + "&__after_id=" + page[page.Count - 1].Key;
			result["paging"] = paging;
			result["summary"] = new Dictionary<string, object> { { "total_count", friends.Count } };
			return result;
		}

		/// <summary>
		/// The request dialog is not shown: for a logged-in user the request goes to their friends (those named in to,
		/// else all, but the excluded, up to the maximum) and the answer carries its ID; with nobody to send to, or
		/// nobody logged in, it is "cancelled".
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			var recipients = !IsLoggedIn || AccessToken.CurrentAccessToken == revokedToken ? new List<string>()
				: friends.Select(f => f.Key).Where(id => (to == null || to.Contains(id)) && (excludeIds == null || !excludeIds.Contains(id))).Take(maxRecipients ?? int.MaxValue).ToList();
			AppRequestResult result;
			if (recipients.Count == 0)
				result = new AppRequestResult { Cancelled = true, RawResult = "{\"cancelled\":true}", To = Enumerable.Empty<string>() };
			else
			{
				result = new AppRequestResult { RequestID = (++lastRequestId).ToString(), To = recipients };
				result.ResultDictionary = new Dictionary<string, object> { { "request", result.RequestID }, { "to", recipients.Cast<object>().ToList() } };
				result.RawResult = System.Text.Json.JsonSerializer.Serialize(result.ResultDictionary);
			}
			if (callback != null)
				callback(result);
		}
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = (permissions ?? Enumerable.Empty<string>()).ToList();
		}

		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	internal class ResultBase : IResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
	}

	internal class LoginResult : ResultBase, ILoginResult
	{
		public LoginResult(AccessToken token) { AccessToken = token; }
		public AccessToken AccessToken { get; private set; }
	}

	internal class GraphResult : ResultBase, IGraphResult
	{
		public IList<object> ResultList { get; set; }
		public Texture2D Texture { get; set; }
	}

	internal class AppRequestResult : ResultBase, IAppRequestResult
	{
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }
	}
}
