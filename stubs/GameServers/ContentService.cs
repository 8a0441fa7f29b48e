// Stand-in for the game's content service (RemoteBundleManager's ContentRequestURL, https://content-service.example/content)
// and its CDN: not rebuilt. It holds asset bundles by bucket and content name, each at a version. A token request (a
// form: bucketName, contentName, screen size, platform) is answered with the token that RemoteContentToken reads
// (contentURL, contentVersion, contentCRC) for the bundle held under that name, or with {"error": ...} for a name it does
// not hold. The bundle at a token's URL is served through the engine's registered bundles (EngineHost.RegisterAsset).
using System;
using System.Collections.Generic;
using System.Text;
using Rebar.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameServers
{
	public class ContentService
	{
		/// <summary>The host of RemoteBundleManager's ContentRequestURL.</summary>
		public const string HostName = "content-service.example";

		readonly Dictionary<string, (string url, int version, uint crc)> contents = new Dictionary<string, (string, int, uint)>();

		/// <summary>The token requests answered (a cached bundle needs none).</summary>
		public int TokenRequests { get; private set; }

		/// <summary>Holds a bundle of the assets under the bucket and content name, at the version.</summary>
		public void Add(string bucket, string content, int version, params Object[] assets)
		{
			string url = "https://" + HostName + "/bundles/" + bucket + "/" + content + ".unity3d";
			var names = new StringBuilder();
			foreach (var asset in assets) names.Append(asset.name).Append('\n');
			EngineHost.RegisterAsset(url, new AssetBundle(assets));
			contents[bucket + " " + content] = (url, version, Crc32(Encoding.UTF8.GetBytes(names.ToString())));
		}

		/// <summary>The engine's handler for the host: the token for the content a POST to /content asks for.</summary>
		public (int, byte[]) Answer(string url, byte[] postData)
		{
			if (postData is null || new Uri(url).AbsolutePath != "/content") return (404, new byte[0]);
			TokenRequests++;
			var form = new Dictionary<string, string>();
			foreach (var pair in Encoding.UTF8.GetString(postData).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) form[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
			string bucket = form.GetValueOrDefault("bucketName"), content = form.GetValueOrDefault("contentName");
			var answer = new JSONObject();
			if (contents.TryGetValue(bucket + " " + content, out var held))
			{
				answer["contentURL"] = held.url;
				answer["contentVersion"] = held.version;
				answer["contentCRC"] = held.crc;
			}
			else answer["error"] = "No content " + content + " in bucket " + bucket;
			return (200, Encoding.UTF8.GetBytes(answer.ToString()));
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
			}
			return ~crc;
		}
	}
}
