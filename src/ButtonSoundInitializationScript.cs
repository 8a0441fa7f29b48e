/*
 * Publishes the inspector-assigned button clips to a static array in Awake; the last instance to
 * wake wins.
 */
using UnityEngine;

public class ButtonSoundInitializationScript : MonoBehaviour {

	public static AudioClip[] ButtonSounds { get; private set; }

	[HideInInspector]
	public AudioClip[] InstanceButtonSounds;

	void Awake()
	{
		ButtonSounds = InstanceButtonSounds;
	}
}
