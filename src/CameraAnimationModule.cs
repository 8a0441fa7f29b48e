/*
 * Plays the camera Animator's intro trigger and ties the animator's speed to the pause state.
 * Start must run before any pause notification arrives, because the handler uses the animator that
 * Start looks up.
 */
using UnityEngine;
using Rebar.Util;

[System.Serializable]
public class CameraAnimationModule {
	public const string IntroClipName = "Intro Camera Animation";

	/// <summary>
	/// Looked up again in Start and never serialized with the module.
	/// </summary>
	[System.NonSerialized]
	Animator animator;

	public string AnimationClipName;
	public bool FreezeFirstFrame;

	public CameraAnimationModule(bool freezeFirstFrame) : this(IntroClipName, freezeFirstFrame) {}
	public CameraAnimationModule(string clipName, bool freezeFirstFrame) {
		AnimationClipName = clipName;
		FreezeFirstFrame = freezeFirstFrame;
	}

	public void Start(GameSceneController controller, Camera camera) {
		animator = camera.GetComponent<Animator>();
		animator.enabled = true;

		animator.SetTrigger("intro");

		if (FreezeFirstFrame) {
			// A speed of 0 holds the animation on its first frame.
			animator.speed = 0;
		} else {
			animator.speed = 1;
		}

		NotificationCenter.DefaultCenter.AddObserver(PauseStateChanged, "PauseGame");
	}

	private void PauseStateChanged(Notification note) {
		animator.SetTrigger("intro");
		bool pauseGameState = note.UserInfo.Get("PauseGameState", false);
		// The value defaults to false when the key is missing. Unpausing sets the speed to 1 even
		// if FreezeFirstFrame was set.
		animator.speed = pauseGameState ? 0 : 1;
	}
}
