using UnityEngine;
using Rebar.Util;

public class CrowdSounds : MonoBehaviour 
{
	public GameSceneController Game;
	
	public AudioClip CrowdIdle;
	public AudioClip CrowdMissFade; // the clip we were told to fade in and out on missed shots and such
	
	private AudioSource CrowdPlayer; // the thing playing the clip currently
	
	// Use this for initialization
	void Start () 
	{
		// The returned source is kept so the idle loop can be paused and resumed.
		CrowdPlayer = Game.SoundPlayer.PlayClipAtPoint(CrowdIdle, Vector3.zero, .5f, true, SoundPlayer.ClipType.SoundEffect);
		
		NotificationCenter.DefaultCenter.AddObserver(Missed, "GameEventGoalNotScored", sender: Game.Events);
	}
	
	private void Missed(Notification note)
	{
		// Missed goals that were not shots, or carry no "Shot" flag, stay silent.
		if (note.UserInfo.Get("Shot", false))
		{
			Game.SoundPlayer.PlayClipAtPoint(CrowdMissFade, Vector3.zero, 1.0f, false, SoundPlayer.ClipType.SoundEffect);
		}
	}
	
	public bool Paused
	{
		get { return !CrowdPlayer.isPlaying; }
		set {
			// Before Start there is no source, and setting this does nothing.
			if (CrowdPlayer != null) {
				if (value) CrowdPlayer.Pause();
				else CrowdPlayer.Play();
			}
		}
	}
}
