/*
 * Plays an impact sound for each puck collision raised on the controller's events, picking the
 * clip by the material hit and scaling volume with impact speed. Materials without a case here, or
 * with no clip assigned, stay silent.
 */
using UnityEngine;
using Rebar.Util;

public class PuckSounds : MonoBehaviour
{
	public GameSceneController Game;
	public GameObject AudioPlayerPrefab;
	public AudioClip PuckHitIce;
	public AudioClip PuckHitWall;
	public AudioClip PuckHitPipe;
	public AudioClip PuckHitNet;
	public AudioClip PuckHitGoalieHelmet;
	public AudioClip PuckHitGoaliePad;
	public AudioClip PuckHitGoalieStick;
	public AudioClip PuckHitGoalieSkate;
	
	public float MinVolume = 0.3f;
	public float MinVolumeSpeed = 2;
	public float MaxVolume = 1;
	public float MaxVolumeSpeed = 30;
	
	void Start()
	{
		var events = Game.Events;
		
		NotificationCenter.DefaultCenter.AddObserver(PlayPuckBounceSound, "GameEventPuckCollision", events);
	}
	
	private void PlayPuckBounceSound(Notification note)
	{
		var type = (MaterialType)(int)note.UserInfo["collisionType"];
		AudioClip c = null;
		
		switch (type)
		{
			case MaterialType.Ice: c = PuckHitIce; break;
			case MaterialType.Wall: c = PuckHitWall; break;
			case MaterialType.Pipe: c = PuckHitPipe; break;
			case MaterialType.Net: c = PuckHitNet; break;
			case MaterialType.GoalieHelmet: c = PuckHitGoalieHelmet; break;
			case MaterialType.GoaliePad: c = PuckHitGoaliePad; break;
			case MaterialType.GoalieSkate: c = PuckHitGoalieSkate; break;
			case MaterialType.GoalieStick: c = PuckHitGoalieStick; break;
		}
		
		if (c != null)
		{
			// Speed maps linearly from MinVolumeSpeed..MaxVolumeSpeed onto MinVolume..MaxVolume,
			// clamped at both ends; with the defaults, speed 16 gives 0.3 + 0.7 × 0.5 = 0.65.
			var volume = Mathf.Lerp(MinVolume, MaxVolume, Mathf.Clamp01(Mathf.InverseLerp(MinVolumeSpeed, MaxVolumeSpeed, (float) note.UserInfo["speed"]))); 
			var loc = (Vector3) note.UserInfo["location"];
			Game.SoundPlayer.PlayClipAtPoint(c, loc, volume, false, SoundPlayer.ClipType.SoundEffect);
		}
	}
}
