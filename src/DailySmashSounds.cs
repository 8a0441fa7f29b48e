/*
 * Plays sounds when any ice block posts "IceBlockDamaged" or "IceBlockBroken", at the position in
 * the notification's "location" entry.
 */
using UnityEngine;
using Rebar.Util;

public class DailySmashSounds : MonoBehaviour
{
	public GameSceneAdditions Additions;
	public AudioClip DamagedSound;
	public AudioClip BrokenSound;
	
	private int lastBrokenFrame;
	private int lastDamagedFrame;
	
	private void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(BlockDamaged, "IceBlockDamaged");
		NotificationCenter.DefaultCenter.AddObserver(BlockBroken, "IceBlockBroken");
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private void BlockDamaged(Notification note)
	{
		// At most one damaged sound per frame, so several hits reported in the same frame don't
		// stack the clip.
		if(lastDamagedFrame != Time.frameCount)
		{
			lastDamagedFrame = Time.frameCount;
			Additions.Controller.SoundPlayer.PlayClipAtPoint(
				DamagedSound, (Vector3)note.UserInfo["location"]);
		}
	}
	
	private void BlockBroken(Notification note)
	{
		// Same once-per-frame limit for the broken sound, tracked apart from the damaged one.
		if(lastBrokenFrame != Time.frameCount)
		{
			lastBrokenFrame = Time.frameCount;
			Additions.Controller.SoundPlayer.PlayClipAtPoint(
				BrokenSound, (Vector3)note.UserInfo["location"]);
		}
	}
}
