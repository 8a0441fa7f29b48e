/*
 * Plays target-smash audio in response to game notifications. A goal clip is chosen by streak
 * length and plays only when no target was broken since the last phase change. A fire start clip
 * plays when the puck catches fire, followed by a looping clip while it stays on fire. Observers
 * are registered in Start and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class StreakSounds : MonoBehaviour
{
	public TargetSmashGameSceneAdditions Controller;
	
	public AudioClip[] GoalSounds;
	
	public AudioClip FireStart;
	
	public AudioClip FireLoop;
	
	private AudioSource fireLoopPlayer;
	
	private int targetsBroken;
	
	
	// Use this for initialization
	void Start () 
	{
		//Add listeners
		NotificationCenter.DefaultCenter.AddObserver(
			this.GoalScored,"GameEventGoalScored",
			this.Controller.Controller.Events, false);
			
		NotificationCenter.DefaultCenter.AddObserver(
			this.TargetHit, "GameEventTargetHit",
			this.Controller.Controller.Events, false);
			
		NotificationCenter.DefaultCenter.AddObserver(
			this.GamePhaseChanged, "GameEventPhaseChanged", 
			this.Controller.Controller.Events, false);
			
		NotificationCenter.DefaultCenter.AddObserver(
			this.FireChanged, "GameEventPuckOnFireChanged",
			this.Controller.Controller.Events, false);
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private void TargetHit(Notification note)
	{
		++this.targetsBroken;
	}
	
	private void GamePhaseChanged(Notification note)
	{
		targetsBroken = 0;
	}

	private void GoalScored(Notification note)
	{
		if(this.targetsBroken == 0)
		{
			// A streak of 1 picks clip 0, streaks longer than the array reuse the last clip, and a
			// length of 0 also clamps to clip 0.
			int streakIndex = Mathf.Clamp(
				this.Controller.TargetSmashGame.CurrentStreakLength-1,
				0,this.GoalSounds.Length-1);
			
			Controller.Controller.SoundPlayer.PlayClipAtPoint(
					this.GoalSounds[streakIndex],UnityEngine.Vector3.zero,1f);
		}
	}
	
	private void FireChanged(Notification note)
	{
		if(this.Controller.TargetSmashGame.IsPuckOnFire)
		{
			Controller.Controller.SoundPlayer.PlayClipAtPoint(
				this.FireStart,UnityEngine.Vector3.zero,1f);
			
			this.StartCoroutine(this.StartFireLoop());
		}
		else
		{
			if(this.fireLoopPlayer)
			{
				this.fireLoopPlayer.Stop();
				this.fireLoopPlayer = null;
			}
		}
	}
	
	private IEnumerator StartFireLoop()
	{
		// Waits for the start clip to finish, then starts the loop only if the puck is still on
		// fire and no loop is already playing, so quick on and off toggles do not stack loops.
		yield return new WaitForSeconds(this.FireStart.length);
		if(this.Controller.TargetSmashGame.IsPuckOnFire)
		{
			if(!this.fireLoopPlayer)
			{
				this.fireLoopPlayer = Controller.Controller.SoundPlayer.PlayClipAtPoint(
					this.FireLoop,UnityEngine.Vector3.zero,1f,true);
			}
		}
	}
	
}
