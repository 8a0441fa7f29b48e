using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Loads the asset bundles that ship with the app from StreamingAssets/Bundles, as listed by
	/// their manifest (the bundle "Bundles" holding the AssetBundleManifest). A bundle with scale
	/// variants (named "name.100", "name.200", ... for scales in percent) is loaded once, at the
	/// scale that suits the screen for the design resolution. Loaded bundles are handed to
	/// PrefabLoader.
	/// </summary>
	public static class AssetBundleLoader
	{
		private static AssetBundleManifest manifest;
		private static int designResolution;
		private static readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

		private static string BundleURL(string name)
		{
			string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, "Bundles"), name);
			return path.Contains("://") ? path : "file://" + path;
		}

		/// <summary>Null until LoadAssetBundleManifest found the manifest.</summary>
		public static AssetBundleManifest GetAssetBundleManifest()
		{
			return manifest;
		}

		/// <summary>The screen height the art was made for; scales are picked relative to it.</summary>
		public static void SetDesignResolution(int resolution)
		{
			designResolution = resolution;
		}

		public static IEnumerator LoadAssetBundleManifest()
		{
			using (var www = WWW.LoadFromCacheOrDownload(BundleURL("Bundles"), 0, 0))
			{
				yield return www;
				AssetBundle bundle = string.IsNullOrEmpty(www.error) ? www.assetBundle : null;
				if (bundle == null)
				{
					Debug.LogWarning("No asset bundle manifest: " + www.error);
					yield break;
				}
				manifest = bundle.Load("AssetBundleManifest") as AssetBundleManifest;
			}
			if (manifest != null && designResolution > 0)
			{
				var scales = new List<float>();
				foreach (string variant in manifest.GetAllAssetBundlesWithVariant())
				{
					float scale;
					if (TryGetVariantScale(variant, out scale) && !scales.Contains(scale))
						scales.Add(scale);
				}
				if (scales.Count > 0)
					LocalAssetBundleLoader.SetScales(scales.ToArray(), designResolution);
			}
		}

		/// <summary>Loads the variant of baseName closest to the chosen scale (the smallest not below it, else the largest).</summary>
		public static IEnumerator LoadScaledAssetBundle(string baseName)
		{
			string best = null;
			float bestScale = 0;
			float wanted = LocalAssetBundleLoader.DefaultAssetBundleScale;
			if (manifest != null)
			{
				foreach (string variant in manifest.GetAllAssetBundlesWithVariant())
				{
					float scale;
					if (!variant.StartsWith(baseName + ".") || !TryGetVariantScale(variant, out scale))
						continue;
					bool better = best == null
						|| (scale >= wanted && (bestScale < wanted || scale < bestScale))
						|| (scale < wanted && bestScale < wanted && scale > bestScale);
					if (better)
					{
						best = variant;
						bestScale = scale;
					}
				}
			}
			if (best == null)
			{
				Debug.LogWarning("No scaled variant of asset bundle " + baseName);
				yield break;
			}
			// Runs inside the caller's coroutine, as this static class has none of its own.
			IEnumerator load = LoadAssetBundle(best);
			while (load.MoveNext())
				yield return load.Current;
		}

		public static IEnumerator LoadAssetBundle(string name)
		{
			if (loadedBundles.ContainsKey(name))
				yield break;
			using (var www = WWW.LoadFromCacheOrDownload(BundleURL(name), 0, 0))
			{
				yield return www;
				AssetBundle bundle = string.IsNullOrEmpty(www.error) ? www.assetBundle : null;
				if (bundle == null)
				{
					Debug.LogWarning("Unable to load asset bundle " + name + ": " + www.error);
					yield break;
				}
				loadedBundles[name] = bundle;
				PrefabLoader.AddAssetBundle(bundle);
			}
		}

		private static bool TryGetVariantScale(string bundleName, out float scale)
		{
			string variant = bundleName.Substring(bundleName.LastIndexOf('.') + 1);
			bool ok = float.TryParse(variant, NumberStyles.Float, CultureInfo.InvariantCulture, out scale);
			scale /= 100;
			return ok && scale > 0;
		}
	}
}
