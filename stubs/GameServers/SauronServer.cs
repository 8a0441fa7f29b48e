// Stand-in for the game's own service, Sauron (Sauron.HostName): its session control ("/sessionControl", posted to by
// LimitedConcreteAnalytics and PushManager) and its inbox ("/inbox", InboxManager's content list). Not rebuilt: it holds
// an app config (a binary property list), the app's latest and least version, and the inbox messages. A session request
// (the Sauron header, then gzip: client time, parameters) is answered in the records LimitedConcreteAnalytics.ParseResponse
// reads: the user and app instance IDs (the request's, or new ones), the app config when asked for (with an "expired"
// entry for an app older than the latest version, critical when older than the least one) and the server time. An inbox
// request is answered with {"messages": [...]}. Game data (GameDataTransfer) is kept under a key of the server's own
// making ("/uploadGameData", answered {} as the upload's answer carries no key; the recovery link that the server would
// send is logged and kept) and given back by that key ("/downloadGameData": a game data record, or an error record for a
// key it does not hold). The house ads' list ("/concreteAd") is empty: nothing to show. Other paths are not found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Analytics;
using Rebar.Util;

namespace GameServers
{
	public class SauronServer
	{
		readonly long appConfigID;
		readonly byte[] appConfig;
		ulong lastID;

		/// <param name="appConfig">The config as the session answers it: a binary property list.</param>
		public SauronServer(long appConfigID, byte[] appConfig, string version)
		{
			this.appConfigID = appConfigID;
			this.appConfig = appConfig;
			LatestVersion = MinimumVersion = version;
		}

		/// <summary>An app older than this is told that an update is available.</summary>
		public string LatestVersion { get; set; }
		/// <summary>An app older than this must update.</summary>
		public string MinimumVersion { get; set; }
		/// <summary>The inbox, in the form InboxMessage reads (messageID, title, action...).</summary>
		public List<JSONObject> Messages { get; } = new List<JSONObject>();
		/// <summary>The link RecoveryManager opens: its own RecoveryURLFormat (the app's scheme), then the key.</summary>
		public static readonly string RecoveryLinkFormat = (string)typeof(RecoveryManager)
			.GetField("RecoveryURLFormat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		/// <summary>The recovery link of the last game data uploaded.</summary>
		public string LastRecoveryLink { get; private set; }
		// Uploaded game data by key, kept for the process: the server outlives a run of the app (a restart).
		static readonly Dictionary<string, byte[]> gameData = new Dictionary<string, byte[]>();

		/// <summary>The engine's handler for the host.</summary>
		public (int, byte[]) Answer(string url, byte[] postData)
		{
			string path = new Uri(url).AbsolutePath;
			var paths = new[] { "/sessionControl", "/inbox", "/uploadGameData", "/downloadGameData", "/concreteAd" };
			if (postData is null || postData.Length < 4 || !paths.Contains(path)) return (404, new byte[0]);
			int header = postData[0] > 3 ? 4 : 1;   // version, then (from version 4) minor version and variation ID
			var input = new ExtendedDataInputStream(new GZipInputStream(new MemoryStream(postData, header, postData.Length - header)));
			if (path == "/inbox")
			{
				var messages = new JSONArray();
				foreach (var message in Messages) messages.Add(message);
				var list = new JSONObject();
				list["messages"] = messages;
				return (200, Encoding.UTF8.GetBytes(list.ToString()));
			}
			if (path == "/concreteAd") return (200, Encoding.UTF8.GetBytes("{\"ads\": []}"));
			if (path == "/sessionControl") input.ReadLong();   // the client's time
			var parameters = new Dictionary<string, string>();
			for (string key; (key = input.ReadUTF()).Length > 0;) parameters[key] = input.ReadUTF();
			if (path == "/uploadGameData") return (200, Encoding.UTF8.GetBytes(Keep(input)));

			var answer = new MemoryStream();
			var output = new ExtendedDataOutputStream(answer);
			void Record(int code, Action<ExtendedDataOutputStream> write)
			{
				var segment = new MemoryStream();
				var segmentOutput = new ExtendedDataOutputStream(segment);
				write(segmentOutput);
				segmentOutput.Flush();
				output.WriteByte(code);
				output.WriteInt((int)segment.Length);
				output.Write(segment.ToArray());
			}
			if (path == "/downloadGameData")
			{
				byte[] data;
				lock (gameData) gameData.TryGetValue(parameters.GetValueOrDefault("gameDataKey") ?? "", out data);
				if (data != null) Record(2, o => o.Write(data));
				else Record(1, o => o.WriteUTF("No game data for this key"));
			}
			else
			{
				Record(2, o => o.WriteUnsignedLong(ulong.TryParse(parameters.GetValueOrDefault("userID"), out var user) ? user : ++lastID));
				Record(3, o => o.WriteUnsignedLong(ulong.TryParse(parameters.GetValueOrDefault("appInstanceID"), out var instance) ? instance : ++lastID));
				if (parameters.GetValueOrDefault("needAppConfig") == "true")
					Record(4, o => { o.WriteUnsignedInt(appConfigID); o.Write(ConfigFor(AppInstance.EncodeVersion(parameters.GetValueOrDefault("version")))); });
				Record(5, o => o.WriteLong(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
			}
			output.WriteByte(0);
			output.Flush();
			return (200, answer.ToArray());
		}

		/// <summary>Keeps the uploaded game data (its length, then its bytes) under a new key and logs its recovery link.</summary>
		string Keep(ExtendedDataInputStream input)
		{
			var data = new byte[input.ReadInt()];
			input.ReadFully(data);
			string key = Guid.NewGuid().ToString("N");
			lock (gameData) gameData[key] = data;
			LastRecoveryLink = RecoveryLinkFormat + key;
			UnityEngine.Debug.Log("Sauron: game data kept; its recovery link: " + LastRecoveryLink);
			return "{}";
		}

		/// <summary>The held config, with an "expired" entry when the app's version is older than the latest or the least one.</summary>
		byte[] ConfigFor(long version)
		{
			bool critical = version < AppInstance.EncodeVersion(MinimumVersion);
			if (!critical && version >= AppInstance.EncodeVersion(LatestVersion)) return appConfig;
			var root = (Dictionary<string, object>)new PropertyList(appConfig, null).RootObject;
			root["expired"] = new Dictionary<string, object> { { "critical", critical } };
			return PropertyListWriter.Write(root);
		}
	}

	/// <summary>Writes a binary property list (bplist00) of dictionaries, lists, strings, booleans, integers and reals.</summary>
	static class PropertyListWriter
	{
		public static byte[] Write(object root)
		{
			var objects = new List<byte[]>();
			Add(objects, root);
			var file = new List<byte>(Encoding.ASCII.GetBytes("bplist00"));
			var offsets = new List<int>();
			foreach (var o in objects) { offsets.Add(file.Count); file.AddRange(o); }
			int table = file.Count;
			foreach (int offset in offsets) file.AddRange(BigEndian(offset, 4));
			file.AddRange(new byte[6] { 0, 0, 0, 0, 0, 0 });
			file.Add(4); file.Add(2);   // offset size, reference size
			file.AddRange(BigEndian(objects.Count, 8));
			file.AddRange(BigEndian(0, 8));
			file.AddRange(BigEndian(table, 8));
			return file.ToArray();
		}

		static int Add(List<byte[]> objects, object value)
		{
			int index = objects.Count;
			objects.Add(null);
			var bytes = new List<byte>();
			switch (value)
			{
				case bool b: bytes.Add((byte)(b ? 0x09 : 0x08)); break;
				case long or int: bytes.Add(0x13); bytes.AddRange(BigEndian(Convert.ToInt64(value), 8)); break;
				case double or float: bytes.Add(0x23); bytes.AddRange(BitConverter.GetBytes(Convert.ToDouble(value)).Reverse()); break;
				case string s:
					bool ascii = s.All(c => c < 128);
					bytes.AddRange(Marker(ascii ? 0x50 : 0x60, s.Length));
					bytes.AddRange(ascii ? Encoding.ASCII.GetBytes(s) : Encoding.BigEndianUnicode.GetBytes(s));
					break;
				case IDictionary<string, object> dict:
					bytes.AddRange(Marker(0xD0, dict.Count));
					var refs = dict.Keys.Select(k => Add(objects, k)).ToList();
					refs.AddRange(dict.Values.Select(v => Add(objects, v)).ToList());
					foreach (int r in refs) bytes.AddRange(BigEndian(r, 2));
					break;
				case IList<object> list:
					bytes.AddRange(Marker(0xA0, list.Count));
					foreach (int r in list.Select(v => Add(objects, v)).ToList()) bytes.AddRange(BigEndian(r, 2));
					break;
				default: throw new NotSupportedException("Property list value " + value);
			}
			objects[index] = bytes.ToArray();
			return index;
		}

		static byte[] Marker(int type, int count)
		{
			return count < 15 ? new[] { (byte)(type | count) } : new[] { (byte)(type | 15), (byte)0x12 }.Concat(BigEndian(count, 4)).ToArray();
		}

		static byte[] BigEndian(long value, int size)
		{
			return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i)))).ToArray();
		}
	}
}
