/*
 * Edits one camera slot from the design console, letting the designer switch it between an
 * intro-animation setup and a custom setup, open the custom sub-screens, and preview the camera.
 * The constructor keeps one CameraSettings object per mode, so switching back restores the earlier
 * object instead of a new one. Each switch writes the chosen object into the shared
 * GameplayConfigurationConstants camera array. The sub-screens receive only the camera index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DesignConsoleEditCameraScreen : DesignConsoleScreen
{
	private const int AnimationMode = 0;
	private const int CustomMode = 1;

	private int cameraMode;
	private int cameraIndex;

	/// <summary>
	/// Indexed by AnimationMode and CustomMode; one slot holds the live settings and the other
	/// holds the alternative for the other mode.
	/// </summary>
	private CameraSettings[] existingSettings = new CameraSettings[2];

	public DesignConsoleEditCameraScreen(int cameraIndex) : base("Edit " + GetCameraName(cameraIndex))
	{
		this.cameraIndex = cameraIndex;
		// A null Animation means the stored settings are custom; otherwise they are animation
		// settings.
		this.cameraMode = (GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Animation == null) ? CustomMode : AnimationMode;
		this.existingSettings[cameraMode] = GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex];

		int unusedMode = (cameraMode == CustomMode) ? AnimationMode : CustomMode;
		// Filling the other slot lets the animation group below read
		// existingSettings[AnimationMode].Animation even when the camera starts in custom mode.
		this.existingSettings[unusedMode] = CreateCameraSettings(unusedMode);

		string[] modeNames = { "Intro Animation", "Custom" };
		// The grid index is the mode itself, because the names are ordered to match AnimationMode
		// (0) and CustomMode (1).
		AddSelectionGrid(null, cameraMode, modeNames, delegate(int i) { SwitchCameraMode(i); }, 2);

		AddGroup(delegate { return cameraMode == CustomMode; }, new DesignConsoleControl[]{
			new DesignConsoleButtonControl("Position settings", EditCameraPosition, null),
			new DesignConsoleButtonControl("Rotation (look target) settings", EditCameraRotation, null),
			new DesignConsoleButtonControl("Zoom (field of view) settings", EditCameraZoom, null)
		});

		AddGroup(delegate { return cameraMode == AnimationMode; }, new DesignConsoleControl[]{
			new DesignConsoleTextControl("Animation: " + existingSettings[AnimationMode].Animation.AnimationClipName),
			new DesignConsoleToggleControl("Freeze Frame", existingSettings[AnimationMode].Animation.FreezeFirstFrame, delegate(bool b) {
				// While this group is visible, the shared entry is the same object as
				// existingSettings[AnimationMode], so writing through the shared array changes it.
				GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Animation.FreezeFirstFrame = b;
			})
		});

		// The bool becomes parameters.Context and is passed on by SetCamera: false transitions,
		// true jumps.
		AddControl(new DesignConsoleButtonControl("Transition to this camera", SetCamera, false));
		AddControl(new DesignConsoleButtonControl("Jump to this camera", SetCamera, true));
	}

	public static string GetCameraName(int cameraIndex)
	{
		switch (cameraIndex)
		{
			case GameplayConfigurationConstants.PreGameCamera: return "Pre Game Camera";
			case GameplayConfigurationConstants.IntroCamera: return "Intro Camera";
			case GameplayConfigurationConstants.MainCamera: return "Main Camera";
			case GameplayConfigurationConstants.ShotCamera: return "Shot Camera";
			case GameplayConfigurationConstants.GameOverCamera: return "Game Over Camera";
			case GameplayConfigurationConstants.WaterBottleCamera: return "Water bottle hit camera";
			default: return "Unknown Camera";
		}
	}

	private void SwitchCameraMode(int i)
	{
		this.cameraMode = i;
		// The constructor fills both slots, so this creates settings only if a slot is still
		// empty.
		if (existingSettings[i] == null) {
			existingSettings[i] = CreateCameraSettings(i);
		}
		// Replaces the shared entry; the other mode's object stays cached for a later switch back.
		GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex] = existingSettings[i];
	}

	private CameraSettings CreateCameraSettings(int mode)
	{
		if (mode == AnimationMode) {
			return new CameraSettings(new CameraAnimationModule(false));
		}
		else {
			return new CameraSettings();
		}
	}

	private void EditCameraPosition(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleEditCameraPositionScreen(cameraIndex));
	}

	private void EditCameraRotation(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleEditCameraRotationScreen(cameraIndex));
	}

	private void EditCameraZoom(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleEditCameraZoomScreen(cameraIndex));
	}

	private void SetCamera(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		this.GameSceneController.GameCamera.SetCameraIndex(cameraIndex, (bool)parameters.Context);
	}
}
