using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Rebar.Util;
using Rebar.Sauron.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// One POST to a Sauron server, run as a coroutine. The Sauron session cookie is sent along
	/// and updated from the reply. When a TestServer is given, it answers instead
	/// of the network. After MakeRequest has finished, Error is null or empty on success.
	/// </summary>
	public class SauronRequest : IDisposable
	{
		private const string CookiesKey = "SauronCookies";
		/// <summary>All Sauron servers share one session, kept under the domain the analytics client uses too.</summary>
		private const string CookieDomain = "sauron.example";
		private static readonly Regex CookiePair = new Regex(@"(?:^|[;,])\s*([^=;,\s]+)=([^;,]*)");
		private static readonly HashSet<string> CookieAttributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"path", "domain", "expires", "max-age", "secure", "httponly", "samesite"
		};
		/// <summary>Cookies per domain, name to value.</summary>
		private static Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();

		private readonly TestServer testServer;
		private readonly string url;
		private readonly byte[] postData;
		private readonly Dictionary<string, string> headers;
		private WWW www;

		public SauronRequest(TestServer testServer, string url, byte[] postData, Dictionary<string, string> headers = null)
		{
			this.testServer = testServer;
			this.url = url;
			this.postData = postData;
			this.headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
		}

		public byte[] Bytes { get; private set; }
		public string Text { get { return Bytes == null ? null : Encoding.UTF8.GetString(Bytes); } }
		public string Error { get; private set; }

		public IEnumerator MakeRequest()
		{
			string cookieHeader = GetCookieHeader(CookieDomain);
			if (!string.IsNullOrEmpty(cookieHeader))
				headers["Cookie"] = cookieHeader;

			Dictionary<string, string> responseHeaders;
			if (testServer != null) {
				responseHeaders = null;
				try {
					TestResponse response = testServer.PrepareResponse(url, postData, headers);
					Bytes = response.Bytes;
					Error = response.Error;
					responseHeaders = response.ResponseHeaders;
				} catch (Exception e) {
					// A server that fails while answering replies with an internal server error.
					Error = "500 Internal Server Error: " + e.Message;
				}
			} else {
				www = new WWW(url, postData, headers);
				while (!www.isDone)
					yield return null;
				Error = www.error;
				Bytes = string.IsNullOrEmpty(Error) ? www.bytes : null;
				responseHeaders = www.responseHeaders;
			}

			if (responseHeaders != null) {
				foreach (var header in responseHeaders) {
					if (string.Equals(header.Key, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
						ParseCookie(CookieDomain, header.Value);
				}
			}
		}

		public void Dispose()
		{
			if (www != null) {
				www.Dispose();
				www = null;
			}
		}

		/// <summary>
		/// The Cookie header value for a domain, e.g. "session=abc; id=7", or null when none is
		/// known.
		/// </summary>
		public static string GetCookieHeader(string domain)
		{
			lock (cookies) {
				Dictionary<string, string> domainCookies;
				if (!cookies.TryGetValue(domain, out domainCookies) || domainCookies.Count == 0)
					return null;
				var parts = new List<string>();
				foreach (var pair in domainCookies)
					parts.Add(pair.Key + "=" + pair.Value);
				return string.Join("; ", parts.ToArray());
			}
		}

		/// <summary>
		/// Takes the name=value pairs of a Set-Cookie header (several cookies may be joined by
		/// commas), ignores their attributes, and keeps them for the domain. An empty value
		/// removes the cookie.
		/// </summary>
		public static void ParseCookie(string domain, string setCookieHeader)
		{
			if (string.IsNullOrEmpty(setCookieHeader))
				return;
			StoreCookies(domain, setCookieHeader);
			ThreadingUtil.Instance.RunOnUnityMainThread(SaveCookies, 0);
		}

		/// <summary>Restores the cookies kept by an earlier run; one "domain cookie-header" line per domain.</summary>
		public static void LoadCookies()
		{
			string saved = PlayerPrefs.GetString(CookiesKey, string.Empty);
			foreach (string line in saved.Split('\n')) {
				int space = line.IndexOf(' ');
				if (space > 0)
					StoreCookies(line.Substring(0, space), line.Substring(space + 1));
			}
		}

		private static void StoreCookies(string domain, string header)
		{
			lock (cookies) {
				Dictionary<string, string> domainCookies;
				if (!cookies.TryGetValue(domain, out domainCookies))
					cookies[domain] = domainCookies = new Dictionary<string, string>();
				foreach (Match match in CookiePair.Matches(header)) {
					string name = match.Groups[1].Value;
					if (CookieAttributes.Contains(name))
						continue;
					string value = match.Groups[2].Value.Trim();
					if (value.Length == 0)
						domainCookies.Remove(name);
					else
						domainCookies[name] = value;
				}
			}
		}

		private static void SaveCookies()
		{
			var lines = new StringBuilder();
			lock (cookies) {
				foreach (string domain in cookies.Keys) {
					string header = GetCookieHeader(domain);
					if (header != null)
						lines.Append(domain).Append(' ').Append(header).Append('\n');
				}
			}
			PlayerPrefs.SetString(CookiesKey, lines.ToString());
			PlayerPrefs.Save();
		}
	}
}
