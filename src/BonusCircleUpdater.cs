/*
 * Shows the current target location's bonus multiplier as a texture on this object's renderer, for
 * target-smash games only. It registers for the reset and period-finished events of the
 * controller, with the first registered as Reset and the second as RoundFinished. Reset chooses
 * and shows the texture, and RoundFinished hides the renderer.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

public class BonusCircleUpdater : MonoBehaviour {
	public GameSceneController Controller;
	public Texture2D[] Textures;
	
	TargetSmashGame game;

	void Start() {
		game = Controller.Game as TargetSmashGame;
		if (game != null) {
			NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", Controller.Events);
			NotificationCenter.DefaultCenter.AddObserver(RoundFinished, "GameEventPeriodFinished", Controller.Events);
			Reset(null);
		} else {
			// For any other game type, the object is switched off and never registers.
			gameObject.SetActive(false);
		}
	}
	
	void Reset(Notification note) {
		// Multiplier 1 maps to Textures[0]. ClampMultiplier keeps the value in its allowed range
		// before the shift.
		int index = ShotLocation.ClampMultiplier(game.CurrentLocation.Style.GetMultiplier() + game.MultiplierAdjustment) - 1;
		if (index < Textures.Length) {
			//Share material; bonus circles get overriden by group bonus circles
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			block.SetTexture("_MainTex", Textures[index]);
			GetComponent<Renderer>().SetPropertyBlock(block);
		} else {
			Debug.LogError("More location types than textures assigned to BonusCircleUpdater. The circle won't update this time.");
		}
		
		// Shows the renderer again after RoundFinished has hidden it.
		if (!GetComponent<Renderer>().enabled) {
			GetComponent<Renderer>().enabled = true;
		}
	}
	
	void RoundFinished(Notification note) {
		GetComponent<Renderer>().enabled = false;
	}
}
