/*
 * Refreshes the HUD puck and stick icons from the player's loadout whenever the intermission state
 * switches to gameplay; other states leave the sprites as they are.
 */
using Rebar.Util;
using UnityEngine;

public class StickPuckIndicator : MonoBehaviour {

	// The required controller object
	public TargetSmashGameSceneAdditions Controller;

	public SpriteRenderer PuckRenderer;
	public SpriteRenderer StickRenderer;

	void Start() {
		NotificationCenter.DefaultCenter.AddObserver(IntermissionStateChanged, "IntermissionStateChanged", Controller.TargetSmashGame.Events);
	}

	void IntermissionStateChanged(Notification note) {
		// The notification's user info has to carry an IntermissionState value under this key.
		var intermissionState = (HudHider.IntermissionState)note.UserInfo["IntermissionState"];
		SetState(intermissionState);
	}

	// Update the icon set based on the current user loadout
	void SetState(HudHider.IntermissionState state) {
		if(state == HudHider.IntermissionState.DuringGameplay) {
			// For an unlimited-use puck or stick, the default item's icon is loaded before the
			// sprites are assigned below.
			if(Controller.Controller.Game.Player.Puck.UnlimitedUse) {
				Puck.DefaultPuck.LoadIcon();
			}
			if(Controller.Controller.Game.Player.Stick.UnlimitedUse) {
				Stick.DefaultStick.LoadIcon();
			}
			
			PuckRenderer.sprite = Controller.Controller.Game.Player.Puck.Icon;
			StickRenderer.sprite = Controller.Controller.Game.Player.Stick.Icon;
		}
	}

	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
}
