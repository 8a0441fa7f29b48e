/*
 * Plays a classified click sound when its UI element is clicked, through a static player that
 * other code can also call directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour, IPointerClickHandler
{
	#region Public Fields

	public ButtonSoundClassification Sound = ButtonSoundClassification.Standard;

	#endregion

	#region Public Methods

	public void OnPointerClick(PointerEventData eventData) {
		Selectable selectable = GetComponent<Selectable>();
		// Clicks on objects without a Selectable, or on non-interactable ones, stay silent.
		if (selectable && selectable.IsInteractable()) {
			OnClick();
		}
	}

	#endregion

	#region Private Methods

	private void OnClick()
	{
		PlayButtonSound(Sound);
	}

	public static void PlayButtonSound(ButtonSoundClassification sound)
	{
		if (!SoundSettings.SoundsEnabled) {
			return;
		}

		// Indexes the array published by ButtonSoundInitializationScript with the enum's integer
		// value, so that array must already be set and long enough.
		AudioClip soundClip = ButtonSoundInitializationScript.ButtonSounds[(int)sound];
		if (soundClip) {
			AudioSource.PlayClipAtPoint(soundClip, Vector3.zero);
		}
	}
	#endregion
}
