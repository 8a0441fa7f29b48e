// Stand-in for the Unity engine: PlayerPrefs, kept in a file under persistentDataPath and written through on each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void ClearCache() { values = null; }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var parts = line.Split('\t');
						if (parts.Length != 3) continue;
						var key = Uri.UnescapeDataString(parts[1]);
						if (parts[0] == "i" && int.TryParse(parts[2], out var i)) values[key] = i;
						else if (parts[0] == "s") values[key] = Uri.UnescapeDataString(parts[2]);
					}
				return values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			// Each Set rewrites the whole file right away, while Unity writes PlayerPrefs to disk
			// only on Save or when the application quits, so values here outlive a crash.
			Save();
		}

		public static void Save()
		{
			if (values is null) return;
			var sb = new StringBuilder();
			foreach (var pair in values)
				sb.Append(pair.Value is int ? "i\t" : "s\t").Append(Uri.EscapeDataString(pair.Key)).Append('\t')
					.Append(pair.Value is int n ? n.ToString() : Uri.EscapeDataString((string)pair.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString());
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
	}
}
