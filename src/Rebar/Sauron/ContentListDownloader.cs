using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Sauron
{
	/// <summary>
	/// A list of content items that a Sauron server hands out, kept in a JSON file between runs.
	/// The server answers a POST with {"tag": [item, ...]} (or {"error": text}); the file holds the
	/// same form plus the subclass's own data.
	/// </summary>
	public abstract class ContentListDownloader<T> where T : ContentListItem
	{
		/// <summary>The items in server order; null until a list was loaded from disk or downloaded.</summary>
		protected List<T> ContentList { get; private set; }

		protected abstract T GenerateContent(JSONObject obj, out string error);
		protected abstract string GetContentRequestURL();
		/// <summary>Key of the item array in the server reply and the file.</summary>
		protected abstract string GetContentTag();
		protected abstract string GetContentPath();

		/// <summary>Adds key/value string pairs to the request, after the standard parameters.</summary>
		protected virtual void WriteCustomRequestParameters(ExtendedDataOutputStream stream) { }
		protected virtual void WriteCustomJSONData(JSONObject sourceObject) { }
		/// <summary>A list was loaded; downloaded tells a fresh server list from the saved one.</summary>
		protected virtual void ContentLoadComplete(JSONObject sourceObject, bool downloaded) { }
		/// <summary>A download ended without a new list; the old list stays.</summary>
		protected virtual void DownloadCanceled(string error) { }

		protected void LoadContentListFromDisk()
		{
			string path = GetContentPath();
			if (!File.Exists(path))
				return;
			JSONObject obj = null;
			try {
				obj = JSONObject.Parse(File.ReadAllText(path));
			} catch (Exception e) {
				Debug.LogError("Unable to read content list " + path + ": " + e);
			}
			if (obj != null && ReadContentList(obj))
				ContentLoadComplete(obj, false);
		}

		protected void SaveContentList()
		{
			if (ContentList == null)
				return;
			var items = new JSONArray();
			foreach (T item in ContentList)
				items.Add(new JSONValue(item.ToJSON()));
			var obj = new JSONObject();
			obj[GetContentTag()] = new JSONValue(items);
			WriteCustomJSONData(obj);

			string path = GetContentPath();
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, obj.ToString());
			} catch (Exception e) {
				Debug.LogError("Unable to save content list " + path + ": " + e);
			}
		}

		/// <summary>
		/// Coroutine that asks the server for the list. The timeout is counted in frame time; at
		/// its end the request is given up.
		/// </summary>
		protected IEnumerator DoDownload(float timeout)
		{
			var body = new MemoryStream();
			Sauron.WriteSauronHeader(body, 4, 3);
			var output = new ExtendedDataOutputStream(new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(body));
			bool ignore;
			RequestParameters.Instance.WriteParametersToStream(output, false, false, out ignore, false);
			WriteCustomRequestParameters(output);
			output.Close();

			using (var request = new SauronRequest(null, GetContentRequestURL(), body.ToArray())) {
				IEnumerator requesting = request.MakeRequest();
				while (requesting.MoveNext()) {
					if ((timeout -= Time.deltaTime) < 0) {
						DownloadCanceled("Timeout downloading " + GetContentTag());
						yield break;
					}
					yield return requesting.Current;
				}

				if (!string.IsNullOrEmpty(request.Error)) {
					DownloadCanceled(request.Error);
					yield break;
				}
				JSONObject obj = JSONObject.Parse(request.Text);
				if (obj == null || obj.ContainsKey("error") || !ReadContentList(obj)) {
					DownloadCanceled(obj != null && obj.ContainsKey("error") ? obj.GetString("error") : "Invalid " + GetContentTag() + " list");
					yield break;
				}
				SaveContentList();
				ContentLoadComplete(obj, true);
			}
		}

		/// <summary>Replaces the list when obj holds one; items that fail to build are skipped with a warning.</summary>
		private bool ReadContentList(JSONObject obj)
		{
			JSONArray items = obj.ContainsKey(GetContentTag()) ? obj[GetContentTag()].Array : null;
			if (items == null)
				return false;
			var list = new List<T>();
			foreach (JSONValue value in items) {
				string error;
				T item = GenerateContent(value.Obj, out error);
				if (item != null)
					list.Add(item);
				else if (error != null)
					Debug.LogWarning("Skipping " + GetContentTag() + " item: " + error);
			}
			ContentList = list;
			return true;
		}
	}
}
