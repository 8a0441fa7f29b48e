using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

// Update the mulitplier text display based on new values
public class StreakInfoUpdater : MonoBehaviour {
	public TargetSmashGameSceneAdditions Controller;
	public TextBox MultiplierValue;

	// Use this for initialization
	void Start () {
		UpdateText();
		NotificationCenter.DefaultCenter.AddObserver(StreakPropertiesChanged, "GameEventStreakLengthChanged", Controller.Controller.Events);
	}

	void StreakPropertiesChanged(Notification note) {
		UpdateText();
	}

	void UpdateText() {
		// Shows the multiplier with an X suffix, for example 3X. It is refreshed on start and on
		// each streak-length change.
		MultiplierValue.Text = Controller.TargetSmashGame.CurrentStreakMultiplier + "X";
	}
}
