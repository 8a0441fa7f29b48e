/*
 * Plays a shot sound whenever the game's events report a shoot, choosing the clip by the shot's
 * speed.
 */
using Rebar.Util;
using UnityEngine;

public class StickSounds : MonoBehaviour
{
	public GameSceneController Game; 
	
	public AudioClip[] ShootSounds;
	
	public Vector2[] VelocityRange;
	
    // Use this for initialization
    void Start () 
	{
		if(ShootSounds.Length != VelocityRange.Length)
		{
			Debug.LogError("ShootSounds and VelocityRange should have the same length.");
		}
		GameEvents events = Game.Events;
		NotificationCenter.DefaultCenter.AddObserver(
			PlayShootSound, "GameEventShoot", events, false);
	}
	
	private void PlayShootSound(Notification note)
	{
		float speed = (float)note.UserInfo["speed"];
		
		//find interval count
		int matchCount = 0;
		// Each range is [x, y), with x included and y excluded, and ShootSounds[i] pairs with
		// VelocityRange[i]. The first pass counts matches and the second walks to the randomly
		// drawn one; for example, two matches and a draw of 1 play the second matching clip. With
		// no match, nothing plays.
		for(int i = 0; i < VelocityRange.Length; ++i)
		{
			if(speed >= VelocityRange[i].x && speed < VelocityRange[i].y)
			{
				++matchCount;
			}
		}
		//choose a random one
		if(matchCount > 0)
		{
			int matchIndex = Random.Range(0,matchCount);
			for(int i = 0; i < VelocityRange.Length; ++i)
			{
				if(speed >= VelocityRange[i].x && speed < VelocityRange[i].y)
				{
					--matchIndex;
					if(matchIndex < 0)
					{
						Game.SoundPlayer.PlayClipAtPoint(ShootSounds[i],Vector3.zero,1f);
						break;
					}
				}
			}
		}
	}
}
