/*
 * Shows and hides the countdown animation prefab, creating it on first use and running each
 * requested action only once an Animator exists. Finishing the countdown also tells every
 * registered addition.
 */
using UnityEngine;
using Rebar;
using Rebar.Util;

public partial class GameSceneController : SceneController {
	Animator countdownAnimation;
	CountdownController countdownController;

	public void PlayCountdownAnimation() {
		Events.PostNotification("GameEventPeriodStartingSoon");
		RunAfterLoadingCountdownAnimation(() => {
			countdownAnimation.gameObject.SetActive(true);
			countdownAnimation.Play("countdown");
		});
	}

	public void CountdownFinished() {
		RunAfterLoadingCountdownAnimation(() => {
			countdownAnimation.gameObject.SetActive(false);
		});

		foreach (var addition in additions) {
			addition.HandleCountdownFinished();
		}
	}


	/// <summary>
	/// Creates the prefab only while countdownAnimation is still null, then wires the
	/// CountdownController to this scene and its skip button. If the loaded object has no Animator,
	/// the action is dropped and the next call tries the load again.
	/// </summary>
	void RunAfterLoadingCountdownAnimation(System.Action action) {
		if (countdownAnimation == null) {
			PrefabLoader.Load("SeasonGameCountdown", (go) => {
				go = (GameObject) Object.Instantiate(go);
				if (go) {
					countdownController = go.GetComponent<CountdownController>();
					countdownController.SkipObject = SkipCountdownControls;
					countdownController.Controller = this;
					countdownAnimation = go.GetComponent<Animator>();
				}
				if (countdownAnimation) action();
			});
		}
		else action();
	}

	/// <summary>
	/// Does nothing until the countdown prefab has been loaded.
	/// </summary>
	public void SkipCountdownAnimation() {
		if (countdownController != null) {
			countdownController.Skip();
		}
	}
}
