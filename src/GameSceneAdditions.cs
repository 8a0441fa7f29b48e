/*
 * Base for scene add-ons that attach to a running game scene. On load it takes the
 * GameSceneController from the load data and registers itself with it, then offers hooks for the
 * controller to call and steps through a list of tutorial prefabs one at a time.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class GameSceneAdditions : SceneController {
	public Transform UiRoot;
	public Transform Root3D;
	public bool ShowModuleUnconditionally;
	protected TutorialModule currentModule;
	protected int moduleIndex;
	public string[] ModuleNames;

	private GameSceneController controller;
	public GameSceneController Controller { get { return controller; } }

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo) {
		base.LoadScene(game, userInfo);
		// The dictionary indexer throws if the key is absent, and the cast fails unless the entry
		// is a GameSceneController.
		controller = (GameSceneController) userInfo[GameEvents.GameSceneInstanceKey];
		controller.AddAdditions(this);
	}

	public void ShowNextModule() {
		if(currentModule != null) {
			AnalyticsEvents.TelratraTutorialStepCompleted(currentModule.name, currentModule.OopsCount);
			currentModule = null;
		}

		if(moduleIndex < ModuleNames.Length) {
			// The index advances before loading, so a failed load moves on to the next name
			// instead of retrying the same one.
			var nextModule = ModuleNames[moduleIndex++];

			if(ShowModuleUnconditionally || !Controller.Game.SaveGame.Prefs.GetHasSeenTutorial(nextModule)) {
				Rebar.Util.PrefabLoader.Load(nextModule, go => {
					go = Object.Instantiate(go);
					if(go != null) {
						go.transform.SetParent(controller.UiRoot);
						currentModule = go.GetComponent<TutorialModule>();
						currentModule.GameAdditions = this;
						currentModule.ShowModule();
					} else {
						Debug.Log("Skipping " + nextModule + " because it couldn't be loaded");
						// Recursing tries the next name, so a run of modules that cannot be loaded
						// is skipped in a single call.
						ShowNextModule();
					}
				}, false);
			}
		}
	}

	public virtual bool HandleNavigateBack() {
		return false;
	}

	public virtual void HandleCountdownFinished() {
	}

	public MessageQueue DialogQueue {
		get { return Controller.DialogQueue; }
	}

	public virtual void DialogsFinishedAfterGame() { }

	public virtual void DisplayGameEndScreen(Dictionary<string, object> userInfo) { }

	public virtual void DisplayFinalGameEndScreen(Dictionary<string, object> userInfo) { }
}
