using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Implements basic functionality for scene lifecycle, used by all scene scripts 
/// (e.g. TelratraSceneController)
/// </summary>
public abstract class SceneController : MonoBehaviour
{
	public GameObject[] SceneContent;
	public Hud Hud;

	private SaveGame saveGame;
	/// <summary>
	/// Falls back to the current save game, with a warning, when it is read before Awake or
	/// LoadScene has set one.
	/// </summary>
	public SaveGame SaveGame {
		get {
			if (saveGame == null)
			{
				Debug.LogWarning("Save game is being accessed before the scene is awoken. Returning the current save game, which may not be what you want.");
				saveGame = TelratraSaveManager.Instance.CurrentSaveGame;
			}
			return saveGame;
		}
		protected set {
			saveGame = value;
		}
	}
	
	private bool mainContentHidden;

	protected virtual void Awake() {
		// Posted first so load observers can call LoadScene. A save game they set is kept because
		// the fallback only fills a null.
		NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);
		if (saveGame == null) saveGame = TelratraSaveManager.Instance.CurrentSaveGame;
	}	

	/// <summary>
	/// Load the scene using the specified save game.
	/// </summary>
	/// <param name="game">
	/// A <see cref="SaveGame"/>
	/// </param>
	/// <param name="userInfo">
	/// A <see cref="Dictionary<System.String, System.Object>"/>
	/// </param>
	public virtual void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		saveGame = game;
	}

	public virtual bool MainContentHidden {
		get {
			return mainContentHidden;
		}
		set {
			// Acts only on a change. SceneContent must be assigned before this is set.
			if (mainContentHidden != value) 
			{
				mainContentHidden = value;
				foreach (var obj in SceneContent) 
				{
					obj.SetActive(!mainContentHidden);
				}
			}
		}
	}
	
	#region " Scene Switching Support "
	
	/// <summary>
	/// The name that should be used to create a notification when the object is awoken. Used to trigger a callback, where necessary.
	/// </summary>
	/// <value>
	/// A string that contains the name.
	/// </value>
	protected abstract string NotificationName {get;}	
	
	/// <summary>
	/// Called when View >> Back is requested, or when Back on the android device is pressed.
	/// </summary>
	public virtual void NavigateBack() {
	}

	protected virtual void Update() {
		if (Input.GetKeyUp(KeyCode.Escape) && Rebar.Sauron.SauronBehaviour.EscapePressedCanContinue()) {
			NavigateBack();
		}
	}
	#endregion	
}
