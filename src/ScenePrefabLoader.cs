/*
 * Loads prefabs by name from registered asset bundles, instantiates them and hands the result to
 * every caller waiting on that name. The first Load creates a host object that survives scene
 * changes and runs one coroutine per request, searching the bundles in the order they were added.
 * A request for a name already in pending adds its callback to that entry instead of starting
 * another search. Loaded lets an instance that reports itself finish the pending entry early, and
 * the Loaded flag then stops the coroutine from calling back a second time.
 */
using Rebar.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows for any Unity project to load prefabs that are contained in an assetbundle.
/// </summary>
public class ScenePrefabLoader : MonoBehaviour
{
	private static ScenePrefabLoader instance;
	
	private static List<AssetBundle> assetBundles = new List<AssetBundle>();
	/// <summary>
	/// Keyed by prefab name; an entry is removed once its callbacks run, so a later Load of the
	/// same name starts a new search.
	/// </summary>
	private static Dictionary<string, LoadInfo> pending = new Dictionary<string, LoadInfo>();
	
	private class LoadInfo
	{
		public List<LoadCallback> Callbacks;
		/// <summary>
		/// Set by Loaded when an instance reports itself before the coroutine finishes; the
		/// coroutine checks it so callbacks run only once.
		/// </summary>
		public bool Loaded;
		
		public LoadInfo(LoadCallback callback)
		{
			Callbacks = new List<LoadCallback>();
			Callbacks.Add(callback);
		}
	}
	
	public delegate void LoadCallback(GameObject loadedObject);
	
	public static void AddAssetBundle(AssetBundle bundle)
	{
		assetBundles.Add(bundle);
	}
	
	public static void RemoveAssetBundle(AssetBundle bundle)
	{
		assetBundles.Remove(bundle);
	}
	
	public static void Load(string name, LoadCallback callback)
	{
		Load(name, false, callback);
	}

	public static void Load(string name, bool asynchronous, LoadCallback callback)
	{
		if (instance == null)
		{
			// The static methods need a MonoBehaviour to start coroutines, so one is created on
			// first use and kept across scene loads.
			instance = new GameObject("ScenePrefabLoader", typeof(ScenePrefabLoader))
				.GetComponent<ScenePrefabLoader>();
			DontDestroyOnLoad(instance.gameObject);
		}
		
		instance.StartCoroutine(instance.LoadCoroutine(name, asynchronous, callback));
	}
	
	public static void Loaded(GameObject gameObject)
	{
		string name = gameObject.name;
		if (name.EndsWith("(Clone)"))
		{
			// Trims the suffix so the name matches the key Load stored, e.g. "Door(Clone)" becomes
			// "Door".
			name = name.Substring(0, name.Length - "(Clone)".Length);
		}
		else
		{
			Debug.Log("Scene prefabs should always have names that end in" +
				" (Clone), but this one's name is " + name +
				". Do you have a ScenePrefab script someplace" +
				" where it doesn't belong?");
		}
		
		LoadInfo loadInfo = pending.Get(name);
		
		if (loadInfo == null)
		{
			// Something's very wrong.
			Debug.LogWarning("Scene Prefab " + gameObject +
				" loaded while nothing" +
				" was trying to load it.");
			return;
		}
		
		pending.Remove(name);
		
		loadInfo.Loaded = true;
		
		CallCallbacks(loadInfo, name, gameObject);
	}
	
	private IEnumerator LoadCoroutine(string name, bool asynchronous, LoadCallback callback)
	{
		LoadInfo loadInfo;
		if (pending.TryGetValue(name, out loadInfo))
		{
			// The object is already in the process of loading. No need to
			// start a new load, but let the load finish calling back.
			loadInfo.Callbacks.Add(callback);
			yield break;
		}
		
		loadInfo = new LoadInfo(callback);
		pending[name] = loadInfo;
		
		GameObject loaded = null;
		
		// Iterates a copy, so bundles added or removed while an asynchronous load is yielding do
		// not disturb the loop.
		foreach (AssetBundle bundle in assetBundles.ToArray())
		{
			if (!asynchronous)
			{
				try {
					loaded = (GameObject)bundle.Load(name);
				} catch (NullReferenceException){
					Debug.LogException(new Exception("NullReferenceException trying to load asset named \"" + name + "\" from bundle " + bundle));
				}
			}
			else
			{
				var request = bundle.LoadAsync(name, typeof(GameObject));
				if (request != null)
				{
					yield return request;
					loaded = (GameObject)request.asset;
				}
			}
			
			// The first bundle that has the asset wins, and callers get an instantiated copy
			// rather than the bundle's asset.
			if (loaded)
			{
				loaded = (GameObject)Instantiate(loaded);
				
				break;
			}
		}
		
		// If Loaded already ran, the callbacks have already fired and the object instantiated here
		// is passed to none of them.
		if (!loadInfo.Loaded)
		{
			pending.Remove(name);
			
			if (loaded == null)
			{
				Debug.LogError("Unable to load a game object named \"" + name +
					"\" from any asset bundle. Check the naming, scene" +
					" classifications, and be sure that the appropriate" +
					" asset bundle was loaded (and given to" +
					" ScenePrefabLoader.)");
			}
			
			// Runs even when nothing was found, so each waiting callback receives null.
			CallCallbacks(loadInfo, name, loaded);
		}
	}
	
	private static void CallCallbacks(LoadInfo loadInfo, string name, GameObject obj)
	{
		int n = loadInfo.Callbacks.Count;
		
		// With three callbacks, the first two get fresh clones and the third gets obj itself.
		for (int i=0; i < n; i++)
		{
			// Only clone the object if we're *not* on the last callback.
			// This ensures everybody gets *a* version of the object,
			// and clones in between should make no noticeable difference.
			GameObject useObj;
			
			if (obj == null)
			{
				useObj = null;
			}
			else if (i + 1 < n)
			{
				useObj = (GameObject)Instantiate(obj);
			}
			else
			{
				useObj = obj;
			}
			
			LoadCallback callback = loadInfo.Callbacks[i];
			
			if (callback != null)
			{
				// Catching here keeps one failing callback from stopping the rest.
				try {
					callback(useObj);
				} catch (Exception e) {
					Debug.LogError("Exception raised in callback after loading " +
						name);
					Debug.LogError(e);
				}
			}
		}
	}
}
