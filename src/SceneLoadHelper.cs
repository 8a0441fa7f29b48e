using Rebar.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Provides functionality related to loading a new scene and invoking a callback when the scene is completely loaded.
/// </summary>
public static class SceneLoadHelper
{
	/// <summary>
	/// Keeps each load observer referenced here until its notification arrives.
	/// </summary>
	public static HashSet<object> retainedObjects = new HashSet<object>();
	
	public static void RunOnLoad(string LoadNotificationName, NotificationCenter.NotificationHandler handler)
	{
		// Declared before the lambda so the handler can remove itself.
		object observer = null;
		
		var startLoadTime = System.DateTime.Now;
        
		observer = NotificationCenter.DefaultCenter.AddObserver(delegate(Notification note) {
			var endLoadTime = System.DateTime.Now;
			Debug.Log("Waited " + (endLoadTime - startLoadTime).TotalSeconds + " s for " + LoadNotificationName);
			// Unregisters before calling the handler, so each registration runs at most once.
			NotificationCenter.DefaultCenter.RemoveObserver(observer);
			retainedObjects.Remove(observer);
			handler(note);
		}, LoadNotificationName);
		
		retainedObjects.Add(observer);
	}

	/// <summary>
	/// Run this block on load.
	/// </summary>
	/// <param name="LoadNotificationName">
	/// A <see cref="System.String"/> - this is the notification that indicates the objects is finished loading and is
	/// ready for post load customization.
	/// </param>
	/// <param name="saveGame">
	/// A <see cref="SaveGame"/> which describes what kind of scene to create.
	/// </param>
	public static void RunOnLoad(string LoadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null)
	{
		// Expects the notification sender to be a SceneController. Any other sender fails the
		// cast.
		RunOnLoad(LoadNotificationName, delegate(Notification note) {
			var newController = (SceneController) note.Sender;
			// Have object load team info
			newController.LoadScene(saveGame, userInfo);
		});
	}
	
	public static void LoadWithBusyIndicator(string sceneName, string LoadNotificationName, NotificationCenter.NotificationHandler handler)
	{
		// Registered before loading starts so the new scene's Awake notification cannot be missed.
		RunOnLoad(LoadNotificationName, handler);
		LoadWithBusyIndicator(sceneName);
	}
	
	public static void LoadWithBusyIndicator(string sceneName, string LoadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null) 
	{
		RunOnLoad(LoadNotificationName, saveGame, userInfo);
		LoadWithBusyIndicator(sceneName);
	}	
	
	public static void LoadWithOutBusyIndicator(string sceneName, string LoadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null)
	{
		RunOnLoad(LoadNotificationName, saveGame, userInfo);
		LoadWithoutBustIndicator(sceneName);
	}	
	
	public static void LoadWithBusyIndicator(string sceneName) 
	{
		ThreadingUtil.Instance.RunLater(LoadWithBusyIndicatorCoroutine(sceneName, true));
	}	
	
	public static void LoadWithoutBustIndicator(string sceneName) 
	{
		ThreadingUtil.Instance.RunLater(LoadWithBusyIndicatorCoroutine(sceneName, false));
	}	
	
	private static IEnumerator LoadWithBusyIndicatorCoroutine(string sceneName, bool showSpinner)
	{
		// Input stays off until the scene has finished loading.
		MixedUIUtil.InputEnabled = false;

		if (showSpinner) PrefabLoader.Load("SceneLoadSpinner", delegate(GameObject go) {
			MonoBehaviour.Instantiate(go);		
		}, false);
		
		var oldVsyncCount = QualitySettings.vSyncCount;		
		
		// Unity ignores targetFrameRate while vSync is on, so vSync is turned off for the load and
		// restored afterwards. The frame rate is then set to 60, not to its earlier value.
		Application.targetFrameRate = 15;
		QualitySettings.vSyncCount = 0;
		
		var loadOperation = SceneManager.LoadSceneAsync(sceneName);
		
		yield return loadOperation;
		
		Application.targetFrameRate = TelratraInitializationScript.TargetFrameRate;
		QualitySettings.vSyncCount = oldVsyncCount;
		
		MixedUIUtil.InputEnabled = true;
	}
}
