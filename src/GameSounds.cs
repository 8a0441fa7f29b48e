/*
 * Turns game notifications (goals, misses, target hits, streak and phase changes, ice blocks) into
 * announcer sounds. Each handler only records GameSoundEvent values through CollectEvent.
 * CollectEvent schedules a single ProcessCollectedEvents pass through ThreadingUtil.RunLater. That
 * pass matches the events against Groups, plays the winning non-queueable sound when its priority
 * beats what is playing or queued, and inserts queueable sounds into a priority-ordered queue.
 * Only one clip is tracked at a time through playingSource, and a coroutine polls it and starts
 * the next queued clip when it stops. hitCrossbar, targetsBroken and targetStreak carry state
 * between notifications.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Rebar.Util;

public class GameSounds : MonoBehaviour
{
	/// <summary>
	/// A sound waiting in queuedClips, or the one playing, paired with the priority of its group;
	/// the priority sets queue order and decides preemption.
	/// </summary>
	private struct QueuedSound
	{
		public readonly GameSound Sound;
		public readonly int Priority;
		
		public QueuedSound(GameSound sound, int priority)
		{
			this.Sound = sound;
			this.Priority = priority;
		}
	}
	
	public GameSceneController Controller;
	public GameSoundGroup[] Groups;
	public bool VoiceOver = false;
	
	private const float DistanceForJustMissing = 0.5f;
	private const float ReallyHighHeight = 5;
	
	/// <summary>
	/// Meaningful only while playingSource is non-null; GetPlayingOrNextPriority and
	/// PlayNextClipIfAppropriate read its Priority only in that case.
	/// </summary>
	private QueuedSound playingSound;
	private AudioSource playingSource;
	
	/// <summary>
	/// Events gathered since the last ProcessCollectedEvents pass; being a set, an event raised
	/// twice in one batch counts once.
	/// </summary>
	private HashSet<GameSoundEvent> triggeredEvents = new HashSet<GameSoundEvent>();
	/// <summary>
	/// Targets hit during the current phase; cleared on every phase change and used to tell goals
	/// with targets from goals without.
	/// </summary>
	private List<TargetInstance> targetsBroken = new List<TargetInstance>();
	private List<QueuedSound> queuedClips = new List<QueuedSound>();
	
	/// <summary>
	/// True while a ProcessCollectedEvents call is pending, so a burst of CollectEvent calls
	/// schedules only one pass.
	/// </summary>
	private bool scheduled = false;
	private IEnumerator checkSoundCoroutine = null;
	/// <summary>
	/// Counts consecutive target hits; reset when a Shooting phase ends with no target broken or
	/// the goal streak drops to 0.
	/// </summary>
	private int targetStreak = 0;
	/// <summary>
	/// Set by a pipe hit near the crossbar and read by GoalNotScored; both goal handlers clear it,
	/// so it applies to one shot only.
	/// </summary>
	private bool hitCrossbar = false;
	
	private void Start()
	{
		// Game events are observed only from Controller.Events as sender; IceBlockBroken is
		// registered with a null sender instead.
		NotificationCenter.DefaultCenter.AddObserver(GoalScored, "GameEventGoalScored", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(GoalNotScored, "GameEventGoalNotScored", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(StreakChanged, "GameEventStreakLengthChanged", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(TargetHit, "GameEventTargetHit", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(PuckOnFireChanged, "GameEventPuckOnFireChanged", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(PuckHitSomething, "GameEventPuckCollision", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(GamePhaseChanged, "GameEventPhaseChanged", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(TimeLow, "GameEventTimeLow", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(NewHighScore, "GameEventNewHighScore", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(NewBestStreak, "GameEventNewBestStreak", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(HitArmor, "GameEventDefenderHitArmor", Controller.Events);
		
		NotificationCenter.DefaultCenter.AddObserver(IceBlockBroken, "IceBlockBroken", null);
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private void PuckHitSomething(Notification note)
	{
		MaterialType type = note.UserInfo.Get("collisionType", MaterialType.Puck);
		if (type == MaterialType.Pipe)
		{
			Vector3 loc = note.UserInfo.Get("location", Vector3.zero);
			Vector2 goalSize = Controller.ArenaConstants.GoalSize;
			Vector3 goalLoc = Controller.ArenaConstants.GoalLocation;
			
			// h is the vertical distance from the goal's top edge (goalLoc.y + goalSize.y) and w
			// the offset from goalLoc.x. With goal at (0,0,0) and size (1.8, 1.2), a hit at x 0.5,
			// y 1.15 gives h 0.05 < 0.1 and w 0.5 < 0.81, so it counts as the crossbar.
			float h = Mathf.Abs(goalLoc.y + goalSize.y - loc.y);
			float w = loc.x - goalLoc.x;
			if (h < 0.1f && w < goalSize.x * 0.45f)
			{
				hitCrossbar = true;
			}
		}
	}
	
	private void NewHighScore(Notification note)
	{
		CollectEvent(GameSoundEvent.NewHighScore);
	}
	
	private void NewBestStreak(Notification note)
	{
		CollectEvent(GameSoundEvent.NewBestStreak);
	}
	
	private void GamePhaseChanged(Notification note)
	{
		// The new phase decides the announcement; at PeriodOver, remaining time picks between
		// PeriodEnded and OutOfTime.
		GamePhase p = note.UserInfo.Get("new", GamePhase.NewGame);
		if (p == GamePhase.Ragdolling)
			CollectEvent(GameSoundEvent.Checked);
		
		if (p == GamePhase.PeriodOver)
		{
			if(Controller.Game.TimeLeft > 0)
				CollectEvent(GameSoundEvent.PeriodEnded);
			else
				CollectEvent(GameSoundEvent.OutOfTime);
		}
			
		// The old phase is checked before targetsBroken is cleared below; leaving Shooting without
		// a broken target ends the target streak.
		p = note.UserInfo.Get("old", GamePhase.NewGame);
		if (p == GamePhase.Shooting && targetsBroken.Count == 0)
		{
			targetStreak = 0;
		}
		
		targetsBroken.Clear();
	}
	
	private void TimeLow(Notification note)
	{
		// Only exactly 10, 5 and 3 produce events; a missing secondsLeft defaults to 5 and so
		// collects LowTime5.
		int timeLeft = note.UserInfo.Get("secondsLeft", 5);
		
		if (timeLeft == 10)
			CollectEvent(GameSoundEvent.LowTime10);
		
		if (timeLeft == 5)
			CollectEvent(GameSoundEvent.LowTime5);
		
		if (timeLeft == 3)
			CollectEvent(GameSoundEvent.LowTime3);
	}
	
	private void HitArmor(Notification note)
	{
		CollectEvent(GameSoundEvent.DefenderHitShield);
	}
	
	private void GoalScored(Notification note)
	{
		// Starts true and turns false on any special circumstance (last second, goalie or pipe
		// touch, broken targets, five-hole); only BoringGoal reads it.
		bool normalGoal = true;
		
		CollectEvent(GameSoundEvent.Goal);
		Vector2 locationInGoal = note.UserInfo.Get("LocationInGoal", Vector2.zero);
		// Location is tested against 0–1 thresholds; the centre band is within 0.1 of 0.5 on both
		// axes, so (0.55, 0.42) is a CenterGoal.
		if (Mathf.Abs(locationInGoal.x - 0.5f) < 0.1f && Mathf.Abs(locationInGoal.y - 0.5f) < 0.1f)
		{
			CollectEvent(GameSoundEvent.CenterGoal);
		}
		
		// Outer 15% bands; a corner needs both an x and a y band. (0.9, 0.1) gives RightCorner
		// only, while (0.05, 0.9) gives HighGoal, HighCornerGoal and LeftCorner.
		bool upLow = locationInGoal.y < 0.15f;
		bool upHigh = locationInGoal.y > 0.85f;
		bool left = locationInGoal.x < 0.15f;
		bool right = locationInGoal.x > 0.85f;
		
		if (upHigh)
		{
			CollectEvent(GameSoundEvent.HighGoal);
			if (left || right)
				CollectEvent(GameSoundEvent.HighCornerGoal);
		}
		
		if (left)
		{
			if (upHigh || upLow)
				CollectEvent(GameSoundEvent.LeftCorner);
		}
		
		if (right)
		{
			if (upHigh || upLow)
				CollectEvent(GameSoundEvent.RightCorner);
		}
		
		Game game = Controller.Game;
		var timeLeft = game.TimeLeft;
		
		if (timeLeft < 1.0f)
		{
			CollectEvent(GameSoundEvent.LastSecondGoal);
			normalGoal = false;
		}
		
		int points = note.UserInfo.Get("Points", 0);
		if (points > 250)
		{
			CollectEvent(GameSoundEvent.AwesomeGoal);
		}
		
		ShotLocation loc = note.UserInfo.Get("ShotLocation", default(ShotLocation));
		if(note.UserInfo.Get("TouchedGoalie", false))
		{
			normalGoal = false;
			CollectEvent(GameSoundEvent.ScoredAfterGoalie);
		}
		
		if((bool) note.UserInfo["TouchedPipe"])
		{
			normalGoal = false;
			CollectEvent(GameSoundEvent.ScoredAfterPipe);
		}
		
		// GoalNoTarget only when no target was broken in this phase; otherwise the goal is not
		// normal.
		if (targetsBroken.Count == 0)
		{
			CollectEvent(GameSoundEvent.GoalNoTarget);
		}
		else
		{
			normalGoal = false;
		}
		
		if (note.UserInfo.Get("WentThroughGoaliesLegs", false))
		{
			CollectEvent(GameSoundEvent.FiveHole);
			normalGoal = false;
		}
		
		if (game is TargetSmashGame)
		{
			var smashGame = (TargetSmashGame)game;
			// Style multiplier plus the game's adjustment, passed through ClampMultiplier; only 2,
			// 3 and 4 have sounds. Style 2 with adjustment 1 gives 3 and GoalFrom3X if the clamp
			// leaves it there.
			int multiplier = ShotLocation.ClampMultiplier(loc.Style.GetMultiplier() + smashGame.MultiplierAdjustment);
			if (multiplier == 2)
				CollectEvent(GameSoundEvent.GoalFrom2X);
			else if (multiplier == 3)
				CollectEvent(GameSoundEvent.GoalFrom3X);
			else if (multiplier == 4)
				CollectEvent(GameSoundEvent.GoalFrom4X);
			
			// AnotherGoal needs a streak of 2+ and 4+ shots this period; BoringGoal also needs
			// normalGoal and 10+ shots, so both can be collected together.
			if (smashGame.CurrentStreakLength >= 2 && smashGame.ShotsMadeThisPeriod >= 4)
				CollectEvent(GameSoundEvent.AnotherGoal);
			
			if (normalGoal && smashGame.ShotsMadeThisPeriod >= 10 && smashGame.CurrentStreakLength >= 2)
				CollectEvent(GameSoundEvent.BoringGoal);
		}
		// Cleared so a crossbar hit on this shot cannot add MissedAfterCrossbar to a later miss.
		hitCrossbar = false;
	}
	
	private void GoalNotScored(Notification note)
	{
		bool touchedGoalie = note.UserInfo.Get("TouchedGoalie", false);
		bool touchedPipe = note.UserInfo.Get("TouchedPipe", false);
		object missedByValue = null;
		// reallyClose is true whenever the MissedBy key exists; a null value there becomes a zero
		// offset.
		bool reallyClose = note.UserInfo.TryGetValue("MissedBy", out missedByValue);
		Vector2 missedBy = (missedByValue == null) ? Vector2.zero : (Vector2)missedByValue;
		
		Vector3 finalLocation = note.UserInfo.Get("FinalPuckLocation", Vector3.zero);
		List<TargetStyle> targets = note.UserInfo.Get("BrokeTargets", (List<TargetStyle>) null);
		bool hitIceTarget = note.UserInfo.Get("TouchedIcedTarget", false);
		Vector3 backWallIntersect;
		bool didFindHitBackWall = note.UserInfo.TryGetValue("BackWallIntersection", out backWallIntersect);
		// Misses whose final puck x lies beyond the goal's x skip the wide and high commentary
		// below.
		bool isGoalTooLow = finalLocation.x > Controller.ArenaConstants.GoalLocation.x;
		
		if (reallyClose && !isGoalTooLow)
		{
			// x is signed (negative means left) while y is compared as is. (-0.3, 0.2) is
			// horizontal and close (0.3 < 0.5), giving JustWide and JustLeft; (0.2, 0.8) is
			// vertical and far, giving FarHigh.
			bool horizPrimary = Mathf.Abs(missedBy.x) > missedBy.y;
			bool hitClose = Mathf.Max(Mathf.Abs(missedBy.x), missedBy.y) < DistanceForJustMissing;
			bool isLeft = missedBy.x < 0;
			
			if (horizPrimary)
			{
				if(hitClose)
					CollectEvent(GameSoundEvent.JustWide);
				else
					CollectEvent(GameSoundEvent.FarWide);
				
				if (isLeft)
				{
					if (hitClose)
						CollectEvent(GameSoundEvent.JustLeft);
					else
						CollectEvent(GameSoundEvent.FarLeft);
				}
				else
				{
					if (hitClose)
						CollectEvent(GameSoundEvent.JustRight);
					else
						CollectEvent(GameSoundEvent.FarRight);
				}
			}
			else if (targets == null || !targets.Contains(TargetStyle.WaterBottle))
			{
				if(hitClose)
					CollectEvent(GameSoundEvent.JustHigh);
				else
				{
					CollectEvent(GameSoundEvent.FarHigh);
					// Needs the intersection above BackWallHeight, while MissedHitBoards below
					// needs it between 0 and that height, so the two never fire for the same shot.
					if (didFindHitBackWall && backWallIntersect.y > Controller.ArenaConstants.BackWallHeight)
						CollectEvent(GameSoundEvent.AboveBackWallGlass);
				}
			}
		}
		
		if (didFindHitBackWall && backWallIntersect.y > 0 && backWallIntersect.y <= Controller.ArenaConstants.BackWallHeight)
			CollectEvent(GameSoundEvent.MissedHitBoards);
		
		float maxHeight = note.UserInfo.Get("MaxHeight", 0.0f);
		if (maxHeight > ReallyHighHeight)
			CollectEvent(GameSoundEvent.ReallyHigh);
		
		if (touchedPipe)
			CollectEvent(GameSoundEvent.MissedAfterPost);
		
		if (hitCrossbar)
			CollectEvent(GameSoundEvent.MissedAfterCrossbar);
		if (touchedGoalie)
			CollectEvent(GameSoundEvent.MissedAfterGoalie);
		if (hitIceTarget)
			CollectEvent(GameSoundEvent.MissedAfterIcedTarget);
		
		hitCrossbar = false;
		// Missed is collected on every call, after the specific events.
		CollectEvent(GameSoundEvent.Missed);
	}
	
	private void StreakChanged(Notification note)
	{
		// Casts to TargetSmashGame, so this handler requires that game type.
		var game = (TargetSmashGame)Controller.Game;
		int newLength = note.UserInfo.Get("new", 0);
		
		if (newLength == 3)
			CollectEvent(GameSoundEvent.HatTrick);
		
		int onFireLength = game.StreakLengthForPuckToStartOnFire;
		// HeatingUp fires when the streak is one or two short of the on-fire length, above 1, and
		// not yet on fire. With onFireLength 5, lengths 3 and 4 qualify; with 3, only 2 does.
		if (newLength > 1 && newLength >= onFireLength - 2 && newLength <= onFireLength - 1 && !game.IsPuckOnFire)
			CollectEvent(GameSoundEvent.HeatingUp);
		
		if (newLength == 0)
			targetStreak = 0;
	}
	
	private void TargetHit(Notification note)
	{
		var game = Controller.Game;
		var target = note.UserInfo.Get("target", (TargetInstance)null);
		int shotPower = 0;
		if (game is TargetSmashGame)
			shotPower = ((TargetSmashGame)game).CurrentShotPower;
		
		targetsBroken.Add(target);
		// Point value depends on shot power, which stays 0 outside TargetSmashGame.
		int value = target.Target.Type.GetValue(shotPower);
		float time = target.Target.Type.TimeValue;

		// The else-if chain collects at most one value event; the first match wins, so a 2-point
		// target that also adds time only gets TwoPoints.
		if (value == 2)
			CollectEvent(GameSoundEvent.TwoPoints);
		else if (value == 3)
			CollectEvent(GameSoundEvent.ThreePoints);
		else if (value == 4)
			CollectEvent(GameSoundEvent.FourPoints);
		else if (value == 5)
			CollectEvent(GameSoundEvent.FivePoints);
		else if (value < 0)
			CollectEvent(GameSoundEvent.NegativeTarget);
		else if (time < 0)
			CollectEvent(GameSoundEvent.NegativeTimeTarget);
		else if (time > 0)
		{
			// AddTimeNearEnd when TimeLeft minus the target's TimeValue is under 5; TimeLeft 8
			// with TimeValue 4 gives 4, so near end.
			if (game.TimeLeft - target.Target.Type.TimeValue < 5)
				CollectEvent(GameSoundEvent.AddTimeNearEnd);
			else
				CollectEvent(GameSoundEvent.AddTime);
		}
		else if (target.Target.Type.Style == TargetStyle.WaterBottle)
		{
			if (shotPower >= 3)
				CollectEvent(GameSoundEvent.SmashWaterBottle);
			else
				CollectEvent(GameSoundEvent.HitWaterBottle);
		}
		else if ((int)target.Target.Type.BasicCurrencyValue > 0)
			CollectEvent(GameSoundEvent.HitCurrencyTarget);
		
		// Every hit counts; TargetStreak is collected from the fourth consecutive hit on.
		targetStreak += 1;
		if (targetStreak > 3)
		{
			CollectEvent(GameSoundEvent.TargetStreak);
		}
	}
	
	private void PuckOnFireChanged(Notification note)
	{
		var game = (TargetSmashGame)Controller.Game;
		
		if (game.IsPuckOnFire)
			CollectEvent(GameSoundEvent.OnFire);
		else if (!game.PeriodOver)
			CollectEvent(GameSoundEvent.LostFire);
	}

	private void IceBlockBroken(Notification note)
	{
		// The sender is the IceBlock; only blocks with a Prize produce sounds, plus HatTrick when
		// PrizesCollected equals 2.
		var block = (IceBlock)note.Sender;
		if (block.Prize != null)
		{
			if (((IceBlockSmashGame)Controller.Game).PrizesCollected == 2)
			{
				CollectEvent(GameSoundEvent.HatTrick);
			}
			CollectEvent(GameSoundEvent.DailySmashGetPrize);
		}
	}
	
	private void CollectEvent(GameSoundEvent s)
	{
		// Events collected before the deferred pass runs are judged together, so the
		// highest-priority one can win.
		triggeredEvents.Add(s);
		
		if (!scheduled)
		{
			scheduled = true;
			ThreadingUtil.Instance.RunLater(ProcessCollectedEvents);
		}
	}
	
	private void ProcessCollectedEvents()
	{
		// Reset first so events collected after this point schedule a fresh pass.
		scheduled = false;
		int highestPriority = int.MinValue;
		List<GameSoundGroup> selectNow = new List<GameSoundGroup>();
		List<GameSoundGroup> queueableGroups = new List<GameSoundGroup>();
		HashSet<GameSoundEvent> immediateTriggers = new HashSet<GameSoundEvent>();

		// Only non-queueable groups at the single highest priority survive into selectNow; a
		// higher priority found later clears both selectNow and immediateTriggers.
		foreach (var evt in triggeredEvents)
		{
			foreach (var grp in Groups)
			{
				if (grp.Trigger == evt)
				{
					if (grp.Queuable)
					{
						queueableGroups.Add(grp);
					}
					else
					{
						if (grp.Priority > highestPriority)
						{
							highestPriority = grp.Priority;
							selectNow.Clear();
							// A queueable group sharing one of these triggers joins selectNow
							// below instead of being queued twice.
							immediateTriggers.Clear();
						}
						if (grp.Priority == highestPriority)
						{
							selectNow.Add(grp);
							immediateTriggers.Add(evt);
						}
					}
				}
			}
		}
		
		// Events with no matching group are simply dropped here.
		triggeredEvents.Clear();
		
		// Queueable groups with sounds either join selectNow when a non-queueable winner shares
		// their trigger, or go into the queue with their next-sound pointer advanced.
		foreach (var group in queueableGroups)
		{
			if (group.Sounds.Length > 0)
			{
				if (immediateTriggers.Contains(group.Trigger))
					selectNow.Add(group); // Don't queue it since we're playing it now anyway.
				else
				{
					QueueSound(group.GetNextSound(), group.Priority);
					group.AdvanceNextSound();
				}
			}
		}
		
		// When the playing or next queued priority is at least the best immediate one, nothing
		// preempts. With no non-queueable match, highestPriority stays int.MinValue, so this
		// branch returns then.
		if (GetPlayingOrNextPriority() >= highestPriority)
		{
			PlayNextClipIfAppropriate();
			QueueSoundsFromQueueableGroups(selectNow);
			return;
		}
		
		// Time to play something new! Pick a sound at random by weight,
		// taking each group's type into account.
		var allClips = new List<GameSound>();
		var allGroups = new List<GameSoundGroup>();
		foreach (var g in selectNow)
		{
			if (g.Sounds.Length > 0)
			{
				// Ordered groups contribute only their next sound; other groups contribute every
				// sound, each by its own weight.
				if (g.SelectionType == GameSoundGroup.Type.Ordererd)
				{
					allClips.Add(g.GetNextSound());
					allGroups.Add(g);
				}
				else
				{
					foreach (var sound in g.Sounds)
					{
						allClips.Add(sound);
						allGroups.Add(g);
					}
				}
			}
		}
		
		float w = 0;
		foreach (var c in allClips)
			w += c.Weight;
		
		// Weighted pick: with weights 1 and 3 and a roll of 2.5, 2.5−1 = 1.5 and 1.5−3 = −1.5 ≤ 0,
		// so index 1. foundIndex starts at the last index in case rounding never reaches 0.
		float selectWeight = UnityEngine.Random.Range(0, w);
		int count = allClips.Count;
		int foundIndex = count - 1;
		for (int i = 0; i < count; i++)
		{
			selectWeight -= allClips[i].Weight;

			if (selectWeight <= 0)
			{
				foundIndex = i;
				break;
			}
		}
		
		allGroups[foundIndex].AdvanceNextSound();
		PlayClip(allClips[foundIndex], allGroups[foundIndex].Priority);
		// Queueable groups in selectNow are then queued, except the one whose trigger was just
		// played.
		QueueSoundsFromQueueableGroups(selectNow, allGroups[foundIndex].Trigger);
	}
	
	private void QueueSoundsFromQueueableGroups(List<GameSoundGroup> groups, GameSoundEvent? maybeTrigger = null)
	{
		// A null trigger means nothing was just played, so every queueable group is queued;
		// non-queueable groups are skipped.
		bool nullTrigger = maybeTrigger == null;
		GameSoundEvent trigger = maybeTrigger ?? default(GameSoundEvent);
		
		foreach (var group in groups)
		{
			if (group.Queuable)
			{
				if (!nullTrigger && group.Trigger == trigger)
					continue; // Don't queue it since we just played it.
				
				QueueSound(group.GetNextSound(), group.Priority);
				group.AdvanceNextSound();
			}
		}
	}
	
	private void QueueSound(GameSound sound, int priority)
	{
		var queuedSound = new QueuedSound(sound, priority);
		// Inserted before the first entry with strictly lower priority, keeping the queue
		// descending with equal priorities in arrival order: [5,3,3] plus 4 becomes [5,4,3,3].
		int insertAt = queuedClips.Count;
		for (int i = 0; i < queuedClips.Count; i++)
		{
			if (queuedClips[i].Priority < priority)
			{
				insertAt = i;
				break;
			}
		}
		
		queuedClips.Insert(insertAt, queuedSound);
	}
	
	private int GetPlayingOrNextPriority()
	{
		if (playingSource != null)
			return playingSound.Priority;
		if (queuedClips.Count > 0)
			return queuedClips[0].Priority;
		// int.MinValue when idle, so any priority wins.
		return int.MinValue;
	}
	
	public void PlayClip(GameSound sound, int priority)
	{
		// An interrupted clip and its watcher coroutine are stopped and not re-queued.
		if (playingSource != null)
		{
			// Something else took over. Stop what we're playing.
			playingSource.Stop();
			StopCoroutine(checkSoundCoroutine);
			playingSource = null;
			checkSoundCoroutine = null;
		}
		
		QueuedSound queuedSound = new QueuedSound(sound, priority);
		if (playingSource == null)
			ActuallyPlayClip(queuedSound);
	}
	
	private void ActuallyPlayClip(QueuedSound sound)
	{
		playingSound = sound;
		// PlayClipAtPoint returns null when that sound type is disabled in SoundSettings; the
		// coroutine then sees no source after one frame and moves to the next queued clip.
		playingSource = Controller.SoundPlayer.PlayClipAtPoint(sound.Sound.Sound, Vector3.zero, 1f, false,
		                                                       VoiceOver ? SoundPlayer.ClipType.VoiceOver : SoundPlayer.ClipType.SoundEffect);
		checkSoundCoroutine = WaitForClipToFinishThenQueueNextClipCoroutine();
		StartCoroutine(checkSoundCoroutine);
	}
	
	private void PlayNextClip()
	{
		if (queuedClips.Count > 0)
		{
			var clip = queuedClips[0];
			queuedClips.RemoveAt(0);
			ActuallyPlayClip(clip);
		}
	}
	
	/// <summary>
	/// Starts the queue head when idle, or preempts the current clip only when the head has
	/// strictly higher priority.
	/// </summary>
	private void PlayNextClipIfAppropriate()
	{
		if (queuedClips.Count > 0)
		{
			if (playingSource == null)
				PlayNextClip();
			else if (playingSound.Priority < queuedClips[0].Priority)
			{
				var clip = queuedClips[0];
				queuedClips.RemoveAt(0);
				PlayClip(clip.Sound, clip.Priority);
			}
		}
	}
	
	private IEnumerator WaitForClipToFinishThenQueueNextClipCoroutine()
	{
		// Waits at least one frame before checking the just-started source. When the clip stops or
		// the source is gone, the state is cleared and the next queued clip starts, chaining
		// through the queue.
		do
			yield return null;
		while (playingSource != null && playingSource.isPlaying);
		
		playingSource = null;
		checkSoundCoroutine = null;
		
		PlayNextClip();
	}
}
