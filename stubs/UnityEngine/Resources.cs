// Stand-in for the Unity engine: Resources, AssetBundle and TextAsset, serving what the host registered (else null).
using System;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Engine.FindAsset(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance) { return Engine.FindAsset(path, systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return (T)Engine.FindAsset(path, typeof(T)); }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		/// <summary>For the host: a text asset holding binary data (as a .bytes file does).</summary>
		public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	/// <summary>A bundle of assets; the host creates one and registers it under its file name or URL.</summary>
	public class AssetBundle : Object
	{
		readonly Object[] assets;
		internal bool loaded = true;

		public AssetBundle(params Object[] assets) { this.assets = assets ?? new Object[0]; }

		public Object mainAsset { get { return loaded && assets.Length > 0 ? assets[0] : null; } }
		public Object Load(string name) { return Find(name, typeof(Object)); }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest(Find(name, type)); }
		public void Unload(bool unloadAllLoadedObjects) { loaded = false; }

		Object Find(string name, Type type)
		{
			if (loaded)
				foreach (var a in assets)
					if (!(a is null) && !a.destroyed && type.IsInstanceOfType(a) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)) return a;
			return null;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset) { this.asset = asset; isDone = true; }
		public Object asset { get; }
	}

	/// <summary>The list of bundles a build holds; names with a variant are written "name.variant".</summary>
	public class AssetBundleManifest : Object
	{
		readonly string[] bundles;

		public AssetBundleManifest(params string[] bundleNames) { bundles = bundleNames ?? new string[0]; }

		public string[] GetAllAssetBundles() { return (string[])bundles.Clone(); }
		public string[] GetAllAssetBundlesWithVariant() { return Array.FindAll(bundles, b => b.IndexOf('.') >= 0); }
	}
}
