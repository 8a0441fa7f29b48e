/*
 * Keeps one music player that survives scene loads and plays the clip set up for the current
 * Situation. Setting MenuSituation takes the first matching MusicAssets entry and swaps or resumes
 * the AudioSource. The music toggle and the resume callback go through PlayOrPauseMusic to pause
 * or resume the current clip.
 */
using UnityEngine;
using System;
using Rebar.Util;

public class MenuMusic : MonoBehaviour
{
	[Serializable]
	public struct SituationalMusic
	{
		public Situation Situation;
		public AudioClip Music;
		public float Volume;
		public bool Loop;
	}
	
	public enum Situation
	{
		Menu, Shop, Game, BeforeGame, BetweenPeriods, GameOverWin, GameOverLose
	}
	
	public SituationalMusic[] MusicAssets { get; set; }
	public static MenuMusic Instance
	{
		get
		{
			return instance;
		}
	}
	
	private AudioClip currentClip = null;

	private static MenuMusic instance;
	private bool otherAppPlayingAudio = false;
	private Situation situation;

	private void Awake()
	{
		// The latest Awake sets the static Instance; the object is kept across scenes and gets an
		// AudioSource if it lacks one, which the other methods fetch with GetComponent each time.
		instance = this;
		DontDestroyOnLoad(gameObject);
		
		var audio = GetComponent<AudioSource>();
		if(audio == null)
			audio = gameObject.AddComponent<AudioSource>();

		SoundSettings.MusicToggled += MusicToggled;
		Aragog.Instance.OnResume += UpdateOtherAppPlayingAudio;
		UpdateOtherAppPlayingAudio();
	}

	private void OnDestroy()
	{
		SoundSettings.MusicToggled -= MusicToggled;
	}

	private void MusicToggled(bool enabled)
	{
		PlayOrPauseMusic(overrideMusicEnabled: true, overrideMusicEnabledValue: enabled);
	}

	private void PlayOrPauseMusic(bool overrideMusicEnabled = false, bool overrideMusicEnabledValue = false)
	{
		// With the override set, the passed toggle value is used instead of
		// SoundSettings.MusicEnabled; nothing happens before a clip has been assigned.
		var musicEnabled = overrideMusicEnabled ? overrideMusicEnabledValue : SoundSettings.MusicEnabled;
		if (currentClip != null)
		{
			if (musicEnabled && !otherAppPlayingAudio)
				GetComponent<AudioSource>().Play();
			else
				GetComponent<AudioSource>().Pause();
		}
	}
	
	private void UpdateOtherAppPlayingAudio()
	{
		var previousSetting = otherAppPlayingAudio;
		otherAppPlayingAudio = false;
		if (previousSetting != otherAppPlayingAudio)
		{
			PlayOrPauseMusic();
		}
	}

	public Situation MenuSituation
	{
		get { return situation; }
		set {
			situation = value;
			Play();
		}
	}
	
	private void Play()
	{
		var s = GetMusicForType(situation);
		// A different clip, including null from an unmatched Situation, stops playback and
		// restarts from the start. The same clip only updates loop and volume, and replays only if
		// it loops and has stopped.
		if (s.Music != currentClip)
		{
			GetComponent<AudioSource>().Stop();
			GetComponent<AudioSource>().clip = s.Music;
			GetComponent<AudioSource>().loop = s.Loop;
			GetComponent<AudioSource>().volume = s.Volume;
			
			if (s.Music != null && SoundSettings.MusicEnabled && !otherAppPlayingAudio)
				GetComponent<AudioSource>().Play();
			
			currentClip = s.Music;
		}
		else
		{
			GetComponent<AudioSource>().loop = s.Loop;
			GetComponent<AudioSource>().volume = s.Volume;
			if (s.Loop && !GetComponent<AudioSource>().isPlaying && SoundSettings.MusicEnabled && !otherAppPlayingAudio)
				GetComponent<AudioSource>().Play();
		}
	}
	
	private SituationalMusic GetMusicForType(Situation type)
	{
		foreach (var c in MusicAssets)
		{
			if (type == c.Situation)
			{
				return c;
			}
		}
		// An unmatched Situation yields the default entry: null Music, volume 0, no loop.
		return default(SituationalMusic);
	}
}
