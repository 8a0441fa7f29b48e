/*
 * Destroys its game object when the game's event source posts either a reset or a period-finished
 * notification, and drops its observers when destroyed.
 */
using UnityEngine;
using Rebar.Util;

public class DestroyOnReset : MonoBehaviour {

	public GameSceneController Game;

	// Use this for initialization
	void Start () {
		NotificationCenter.DefaultCenter.AddObserver(Reset, GameEvents.ResetNotification, Game.Events);
		NotificationCenter.DefaultCenter.AddObserver(Reset, GameEvents.PeriodFinishedNotification, Game.Events);
	}

	private void Reset(Rebar.Util.Notification note) {
		Destroy(gameObject);
	}

	private void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
}
