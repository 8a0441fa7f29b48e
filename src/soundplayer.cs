/*
 * Plays clips through a pool of AudioSources it creates as needed, honoring the sound-effect and
 * voice-over switches in SoundSettings; a disabled type returns null or does nothing. The static
 * PlayClip bypasses the pool and uses Unity's AudioSource.PlayClipAtPoint.
 */
using UnityEngine;
using System;
using Rebar;
using System.Collections.Generic;

public class SoundPlayer
{
	private List<AudioSource> createdSources = new List<AudioSource>();
	public enum ClipType
	{
		SoundEffect,
		VoiceOver,
	}
	
	public AudioSource PlayClipAtPoint(AudioClip clip, Vector3 location, float volume = 1, bool loop = false, ClipType type = ClipType.SoundEffect)
	{
		if ((type == ClipType.SoundEffect && !SoundSettings.SoundsEnabled) ||
		    (type == ClipType.VoiceOver && !SoundSettings.VOEnabled))
			return null;
		
		var audioSrc = FindAvailableSourceOrCreateNew();
		audioSrc.clip = clip;
		audioSrc.transform.position = location;
		audioSrc.volume = volume;
		audioSrc.loop = loop;
		audioSrc.Play();
		
		return audioSrc;
	}
	
	private AudioSource FindAvailableSourceOrCreateNew()
	{
		foreach (var src in createdSources)
		{
			// A source is reused only when stopped with time 0. New sources are named by pool
			// index and get minDistance 10; the pool never shrinks.
			if (!src.isPlaying && src.time == 0)
				return src;
		}
		
		var obj = new GameObject("Audio player " + createdSources.Count, typeof(AudioSource));
		var audioSrc = obj.GetComponent<AudioSource>();
		audioSrc.minDistance = 10;
		createdSources.Add(audioSrc);
		
		return audioSrc;
	}
	
	public static void PlayClip(AudioClip clip, Vector3 location = default(Vector3), float volume = 1, ClipType type = ClipType.SoundEffect)
	{
		if ((type == ClipType.SoundEffect && !SoundSettings.SoundsEnabled) ||
		    (type == ClipType.VoiceOver && !SoundSettings.VOEnabled))
			return;
		
		AudioSource.PlayClipAtPoint(clip, location, volume);
	}
}
