/*
 * Keeps the rendered stick matching the player's current stick, checked on start, on a
 * stick-change notification and before each period, and loads the stick's prefab only when the
 * stick differs from the last one applied. The prefab either supplies a custom model, which
 * replaces the hidden default stick at the same parent and local transform, or a texture painted
 * onto the default stick's material.
 */
using Rebar.Util;

using UnityEngine;

public class StickManager : MonoBehaviour {

	// The scene controller - a required dependency
	public GameSceneController Controller;

	private GameObject instantiatedStick;
	private Stick SelectedStick;
	
	// Use this for initialization
	void Start () {
		SetupStick();
		NotificationCenter.DefaultCenter.AddObserver(CheckStickChanged, "PlayerStickChanged", Controller.Game.Player);
		NotificationCenter.DefaultCenter.AddObserver(CheckStickChanged, "GameEventPeriodStartingSoon", Controller.Events);
	}

	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void CheckStickChanged(Notification note) {
		SetupStick();
	}

	void SetupStick() {
		Stick stick = Controller.Game.Player.Stick;
		// Comparing against SelectedStick skips reloading when the period-start notification
		// arrives with an unchanged stick.
		if (stick != SelectedStick) {
			SelectedStick = stick;
			
			// If there is no renderer loaded yet, we can't texture it
			if ( Controller.DefaultStick.GetComponent<Renderer>() != null ) {
				
				PrefabLoader.Load(stick.ResourceName, delegate (GameObject obj) {
					if (obj == null) {
						Debug.LogWarning("Unable to load stick resources named " + stick.ResourceName);
					} else {
						obj = (GameObject)UnityEngine.Object.Instantiate(obj);
						StickResources resources = obj.GetComponent<StickResources>();

						// Removes the custom model of an earlier stick so models don't pile up
						// beside the default stick.
						if (instantiatedStick != null) {
							Destroy(instantiatedStick);
							instantiatedStick = null;
						}

						GameObject defaultStick = Controller.DefaultStick;
						if (resources.CustomStickObject) {
							defaultStick.SetActive(false);
							Transform sourceLocation = defaultStick.transform;
							instantiatedStick = (GameObject)Instantiate(resources.CustomStickObject);
							instantiatedStick.transform.SetParent(sourceLocation.parent);
							instantiatedStick.transform.localPosition = sourceLocation.localPosition;
							instantiatedStick.transform.localRotation = sourceLocation.localRotation;
							instantiatedStick.transform.localScale = sourceLocation.localScale;
						} else {
							defaultStick.SetActive(true);
							defaultStick.GetComponent<Renderer>().material.SetTexture("_MainTex", resources.Texture);
						}
						
						// The loaded instance only carries the resources, so it is discarded once
						// they have been applied.
						Destroy(obj);
					}
				});
			}
		}
	}
}
