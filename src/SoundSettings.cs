using UnityEngine;
using System;

/**
 * Manages the game's sound setting preferences.  This class is a utility, 
 * but does not have to be static.
 */
public static class SoundSettings
{	/** These were originally PlayerPrefs flags that we persisted in the game. */
	private static string MuteSfx = "MuteSFX";
	private static string MuteMusic = "MuteMusic";
	private static string MuteVO = "MuteVO";
	
	/** Occurs when the state of sounds effects has been changed. */
	public static event Action<bool> SFXToggled;
	
	/** Occurs when the state of music has changed. */
	public static event Action<bool> MusicToggled;
	
	/** Occurs when the state of voice over sounds has changed. */
	public static event Action<bool> VOToggled;
	
	/** Returns true if sound effects are enabled; this, like backgrond music, is persisted in the game. */
	public static bool SoundsEnabled
	{
		// A missing key reads as 0, so sound effects start enabled on a fresh install.
		get	{ return PlayerPrefs.GetInt(MuteSfx) == 0; }
		set 
		{
			// The event fires only on a real change and before the new value is stored.
			if (SFXToggled != null && SoundsEnabled != value) SFXToggled(value);
			// Pins the current voice-over state before SFX changes, since VOEnabled falls back to
			// the SFX flag while MuteVO is unset.
			PlayerPrefs.SetInt(MuteVO, VOEnabled ? 0 : 1);
			PlayerPrefs.SetInt(MuteSfx, value ? 0 : 1); 
		}
	}
	
	/** Returns true if music is enabled; this is persisted in the game. */
	public static bool MusicEnabled
	{
		get { return PlayerPrefs.GetInt(MuteMusic) == 0; }
		set 
		{
			if (MusicToggled != null && MusicEnabled != value) MusicToggled(value);
			PlayerPrefs.SetInt(MuteMusic, value ? 0 : 1); 
		}
	}
	
	/** Returns true if voice over sounds are enabled; this, like backgrond music, is persisted in the game. */
	public static bool VOEnabled
	{
		// With no MuteVO key yet, voice-over follows the sound-effects flag.
		get	
		{
			// We got new functionality for optional preferences, but we keep on relying to the tradition for legacy.
			if (PlayerPrefs.HasKey(MuteVO))	return PlayerPrefs.GetInt(MuteVO) == 0;
			else return PlayerPrefs.GetInt(MuteSfx) == 0;
		}
		set 
		{
			if (VOToggled != null && VOEnabled != value) VOToggled(value);
			PlayerPrefs.SetInt(MuteVO, value ? 0 : 1);
		}
	}
}
