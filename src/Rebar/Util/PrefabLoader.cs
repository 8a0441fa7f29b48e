using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Finds an asset (a prefab, by default) by name, first in Resources, then in the asset bundles
	/// added with AddAssetBundle, in the order they were added. The callback gets the asset itself,
	/// not an instance (null when no source holds it): before Load returns, or on a later frame
	/// for an asynchronous load.
	/// </summary>
	public static class PrefabLoader
	{
		private static readonly List<AssetBundle> assetBundles = new List<AssetBundle>();

		public static void AddAssetBundle(AssetBundle bundle)
		{
			if (bundle != null && !assetBundles.Contains(bundle))
				assetBundles.Add(bundle);
		}

		public static void Load(string name, Action<GameObject> callback, bool asynchronous = false)
		{
			Load<GameObject>(name, callback, asynchronous);
		}

		public static void Load<T>(string name, Action<T> callback, bool asynchronous = false) where T : UnityEngine.Object
		{
			if (asynchronous)
			{
				ThreadingUtil.Instance.RunLater(() => Load<T>(name, callback));
				return;
			}
			T loaded = Resources.Load(name) as T;
			if (loaded == null)
			{
				assetBundles.RemoveAll(bundle => bundle == null);
				foreach (AssetBundle bundle in assetBundles)
				{
					loaded = bundle.Load(name) as T;
					if (loaded != null)
						break;
				}
			}
			if (loaded == null)
				Debug.LogWarning("PrefabLoader: no " + typeof(T).Name + " named \"" + name + "\" in Resources or a loaded asset bundle.");
			if (callback != null)
				callback(loaded);
		}
	}
}
