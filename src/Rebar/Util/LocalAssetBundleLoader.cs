/*
 * Loads bundles from the Bundles folder under streaming assets, choosing a scaled file and caching
 * each one by file name. SetScales fixes the default scale; the classification overload derives
 * the name, CRC and scale and defers to the file-name overload, which builds the URL and loads
 * through the WWW cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;


namespace Rebar.Util
{
	public static class LocalAssetBundleLoader
	{
		static LocalAssetBundleLoader()
		{
			string root = Path.Combine(Application.streamingAssetsPath, "Bundles");
			if (!root.Contains("://"))
			{
				root = "file://" + root;
			}
			AssetBundleRootURL = root;
			
			DefaultAssetBundleScale = 1;
			
			LoadedBundles = new Dictionary<string, AssetBundle>();
		}
		public static float DefaultAssetBundleScale {get; private set;}
		public static void SetScales(float[] validScales, int designResolution)
		{
			// Picks the smallest valid scale not below screen height / design resolution: 1200 /
			// 768 = 1.5625 with scales {1, 1.5, 2} gives 2; if none is large enough it stays 10.
			var wantedScale = (float)Screen.height / designResolution;
			var chosenScale = 10f;
			
			foreach (var scale in validScales)
			{
				if (scale >= wantedScale && scale < chosenScale)
				{
					chosenScale = scale;
				}
			}
			
			DefaultAssetBundleScale = chosenScale;
		}
		
		
		public static IEnumerator LoadAssetBundle(SceneClassificationInfo.Classifications classification, Action<AssetBundle> callback = null)
		{
			// Remote bundles are not supported here
			if (SceneClassificationInfo.IsRemote(classification))
			{
				Debug.LogWarning("Trying to load a remote asset bundle using AssetBundleLoader is not supported.");
				if (callback != null)
				{
					callback(null);
				}
				yield break;
			}
			
			float scale = DefaultAssetBundleScale;
			
			if (!SceneClassificationInfo.IsResizable(classification))
			{
				scale = 1;
			}
			
			var enumerator = LoadAssetBundle(SceneClassificationInfo.GetFileName(classification), !SceneClassificationInfo.CanLoadAsScenes(classification), SceneClassificationInfo.GetCRC(classification, scale), scale, callback);
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}
		
		public static IEnumerator LoadAssetBundle(string filename, bool addToScenePrefabs, uint crc, float scale = 1, Action<AssetBundle> callback = null)
		{
			// Keyed by file name alone, so a later call with another scale or CRC returns the
			// bundle first loaded.
			if (LoadedBundles.ContainsKey(filename))
			{
				if (callback != null)
				{
					callback(LoadedBundles[filename]);
				}
				yield break;
			}
			
			// The suffix is the percentage: 1 gives _100, 1.5 gives _150, 0.625 gives _62.5 after
			// trimming zeros; NaN gives no suffix.
			scale *= 100;
			
			string scaleStr;
			if (Single.IsNaN(scale))
			{
				scaleStr = string.Empty;
			}
			else if (scale == Mathf.Floor(scale))
			{
				scaleStr = "_" + scale.ToString();
			}
			else
			{
				scaleStr = "_" + scale.ToString().TrimEnd(new char[]{'0'});
			}
			var path = Path.Combine(AssetBundleRootURL, filename + scaleStr + ".unity3d");
			
			Debug.Log("Loading asset bundle from " + path);
			
			using (var www = WWW.LoadFromCacheOrDownload(path, 0, crc))
			{
				yield return www;
				var loadedBundle = www.assetBundle;
				if (addToScenePrefabs)				
				{
					PrefabLoader.AddAssetBundle(loadedBundle);
				}
				// Cached before the callback runs, so later calls skip the download.
				LoadedBundles[filename] = loadedBundle;
				if (callback != null)
				{
					callback(loadedBundle);
				}
			}
		}
		
		private static readonly string AssetBundleRootURL;
		
		
		private static readonly Dictionary<string, AssetBundle> LoadedBundles;
		
	}
}
