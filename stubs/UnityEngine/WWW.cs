// Stand-in for the Unity engine: WWW (real HTTP through HttpClient, asynchronously; hosts the engine's host answers in-process), WWWForm and the asset bundle Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string err;
		byte[] data;
		AssetBundle bundle;
		Dictionary<string, string> requestHeaders, received;

		public WWW(string url) : this(url, null, true) { }
		public WWW(string url, byte[] postData) : this(url, postData, true) { }
		public WWW(string url, WWWForm form) : this(url, form.data, true) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, false)
		{
			requestHeaders = headers;
			if (!done) _ = Fetch(url, postData, null);
		}

		WWW(string url, byte[] postData, bool send)
		{
			bundle = Engine.FindBundle(url);
			if (bundle != null) { bundle.loaded = true; done = true; }
			else if (send) _ = Fetch(url, postData, null);
		}

		/// <param name="failure">The error to report even when the transfer succeeds (content the stand-in cannot read).</param>
		async Task Fetch(string url, byte[] postData, string failure)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) throw new ArgumentException("Malformed URL: " + url);
				if (uri.IsFile) data = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
				else if (uri.Scheme != "http" && uri.Scheme != "https") err = "Unsupported protocol: " + uri.Scheme;
				else if (Engine.hosts.TryGetValue(uri.Host, out var host))
				{
					int status;
					(status, data) = host(url, postData);
					if (status >= 300) err = status + " " + new HttpResponseMessage((HttpStatusCode)status).ReasonPhrase;
				}
				// Nothing listens on a phone's own loopback address: the request fails as it would there.
				else if (IPAddress.TryParse(uri.Host, out var ip) && IPAddress.IsLoopback(ip)) err = "Cannot connect to destination host";
				else
				{
					var request = new HttpRequestMessage(postData is null ? HttpMethod.Get : HttpMethod.Post, uri);
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Content-Type"] = "application/x-www-form-urlencoded" };
					if (requestHeaders != null) foreach (var h in requestHeaders) headers[h.Key] = h.Value;
					if (postData != null) request.Content = new ByteArrayContent(postData);
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (var response = await http.SendAsync(request, cancel.Token))
					{
						var all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (var h in response.Headers) all[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						foreach (var h in response.Content.Headers) all[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						received = all;
						data = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e) { err = e.Message; }
			finally { if (err is null) err = failure; done = true; }
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Jumps from 0 to 1 when the transfer ends, whereas Unity's WWW reports the fraction
		/// downloaded so far.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public string text
		{
			get
			{
				var b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Dictionary<string, string> responseHeaders { get { return done && received != null ? received : new Dictionary<string, string>(); } }
		public AssetBundle assetBundle { get { return done ? bundle : null; } }
		public override bool keepWaiting { get { return !done; } }
		public void Dispose() { cancel.Cancel(); }

		/// <summary>
		/// Serves the bundle from the cache (files under temporaryCachePath, keyed by the URL's file name and version):
		/// a CRC other than the one the entry was stored with deletes the entry and fails. Otherwise the host's
		/// registered bundle for the URL is served and cached; anything else is downloaded, but real bundle data
		/// cannot be read by the stand-in.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0)
		{
			var www = new WWW(url, null, false);
			var cached = Caching.Find(url, version);
			if (cached != null && crc != 0 && crc != Caching.CrcOf(cached))
			{
				File.Delete(cached);
				www.Fail("CRC Mismatch. Provided " + crc + ", calculated " + Caching.CrcOf(cached) + " from data. Will not load AssetBundle '" + url + "'");
			}
			else if (www.bundle != null)
			{
				if (cached is null) Caching.Store(url, version, crc);
			}
			else if (cached != null) www.Fail("Cannot load cached AssetBundle '" + url + "': its content is no longer served");
			else _ = www.Fetch(url, null, "The AssetBundle '" + url + "' can't be loaded: the stand-in reads no bundle data");
			return www;
		}

		void Fail(string message) { bundle = null; err = message; done = true; }
	}

	public sealed class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
	}

	public static class Caching
	{
		static string Root { get { return Path.Combine(Application.temporaryCachePath, "UnityCache"); } }

		static string EntryDir(string url)
		{
			var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : url;
			var file = Path.GetFileName(path);
			foreach (var c in Path.GetInvalidFileNameChars()) file = file.Replace(c, '_');
			return Path.Combine(Root, file.Length > 0 ? file : "_");
		}

		internal static string Find(string url, int version)
		{
			var dir = EntryDir(url);
			if (!Directory.Exists(dir)) return null;
			var files = Directory.GetFiles(dir, version + ".*");
			return files.Length > 0 ? files[0] : null;
		}

		internal static uint CrcOf(string entry) { return uint.Parse(Path.GetExtension(entry).Substring(1)); }

		/// <summary>Stores an entry; without a CRC from the caller, one is derived from the entry's name (FNV-1a).</summary>
		internal static void Store(string url, int version, uint crc)
		{
			var dir = EntryDir(url);
			Directory.CreateDirectory(dir);
			var content = Encoding.UTF8.GetBytes(url);
			if (crc == 0)
			{
				crc = 2166136261;
				foreach (var b in Encoding.UTF8.GetBytes(Path.GetFileName(dir))) crc = (crc ^ b) * 16777619;
			}
			File.WriteAllBytes(Path.Combine(dir, version + "." + crc), content);
		}

		public static bool IsVersionCached(string url, int version) { return Find(url, version) != null; }

		public static bool MarkAsUsed(string url, int version)
		{
			var entry = Find(url, version);
			if (entry is null) return false;
			File.SetLastWriteTimeUtc(entry, DateTime.UtcNow);
			return true;
		}

		public static bool CleanCache()
		{
			if (Directory.Exists(Root)) Directory.Delete(Root, true);
			return true;
		}

		/// <summary>
		/// A fixed 4 GiB with no setter here, whereas Unity lets the cache's disk limit be set.
		/// </summary>
		public static long maximumAvailableDiskSpace { get { return 4L * 1024 * 1024 * 1024; } }

		public static long spaceOccupied
		{
			get
			{
				long total = 0;
				if (Directory.Exists(Root)) foreach (var f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories)) total += new FileInfo(f).Length;
				return total;
			}
		}

		public static long spaceFree { get { return Math.Max(0, maximumAvailableDiskSpace - spaceOccupied); } }
	}
}
