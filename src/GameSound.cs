/*
 * Loads an AudioClip from Resources by name on first use and caches it until the name changes;
 * GameSoundGroup reads Weight for its random picks.
 */
using UnityEngine;

[System.Serializable]
public class GameSound 
{
	[SerializeField]
	private string resourceName;

	[System.NonSerialized]
	private AudioClip loadedSound;

	public float Weight = 1.0f;

	public string ResourceName 
	{ 
		get { return resourceName; } 
		set { 
			if (resourceName != value) {
				resourceName = value;
				loadedSound = null;
			}
		}
	}
	
	public AudioClip Sound
	{
		get {
			if (loadedSound == null) loadedSound = (AudioClip) Resources.Load(ResourceName, typeof(AudioClip));

			return loadedSound;
		}
	}
}
