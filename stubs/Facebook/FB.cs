// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, AccessToken and the result classes of
// the interfaces in src/Facebook/Unity. A sign-in service without Facebook: login answers "cancelled"
// unless a test has logged a user in with FB.TestLogIn; graph calls end with an error result, except
// "/me", which answers the id and name of the user a test logged in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		private static string userName;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>Test hook: a user is logged in, as after a granted login dialog.</summary>
		public static void TestLogIn(string userId, string name, IEnumerable<string> permissions, DateTime expirationTime)
		{
			userName = name;
			AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), userId, expirationTime, permissions);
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
			string path = query.Split('?')[0].TrimEnd('/');
			if (!IsLoggedIn)
				result.Error = "400 Bad Request: An active access token must be used to query information about the current user.";
			else if (path == "/me" && method == HttpMethod.GET)
			{
				result.ResultDictionary = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", userName } };
				result.RawResult = System.Text.Json.JsonSerializer.Serialize(result.ResultDictionary);
			}
			else
				result.Error = "Network error: graph.facebook.com is not reachable";
			if (callback != null)
				callback(result);
		}

		/// <summary>The request dialog is not shown: the answer is "cancelled", sent to nobody.</summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			if (callback != null)
				callback(new AppRequestResult { Cancelled = true, RawResult = "{\"cancelled\":true}", To = Enumerable.Empty<string>() });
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
