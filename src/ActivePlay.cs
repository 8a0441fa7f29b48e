/*
 * Runs one Play during a game. Start gathers random type overrides and scheduled type swaps,
 * builds the target list from the Play's targets with those changes applied, wraps each target in
 * a TargetInstance and posts "GameEventTargetAdded" for it. BeginShot then spends shots,
 * DestroyTarget removes targets that were hit, and IsDone reports when either runs out. Start must
 * run first, because it creates the list the other members read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class ActivePlay {
	public ActivePlay(Play play, bool specialPlay=false) {
		this.Play = play;
		this.SpecialPlay = specialPlay;
	}
	
	private List<TargetInstance> TargetsList;
	public IEnumerable<TargetInstance> Targets { get { return TargetsList; } }
	
	private int ShotsRemaining;
	public Play Play { get; private set; }
	
	public bool SpecialPlay { get; private set; }
	
	private List<TargetType> OverrideTypes;
	public void AddTargetTypeOverride(TargetType newType) {
		if(OverrideTypes == null) 
			OverrideTypes = new List<TargetType>();
		OverrideTypes.Add(newType);
	}
	
	private Dictionary<TargetType, TargetType> ChangedTypes;
	public void SwapTargetType(TargetType oldType, TargetType newType) {
		if(ChangedTypes == null)
			ChangedTypes = new Dictionary<TargetType, TargetType>();
		ChangedTypes[oldType] = newType;
	}
	
	/// <summary>
	/// Live targets whose type counts toward completion; a play that has none of these is done as
	/// soon as it starts.
	/// </summary>
	private int PrimaryTargetCount; 
	
	public void Start(TargetSmashGame game) {
		this.CheckTargetOverrides(game);
		// Duration is a shot budget: each BeginShot takes one shot from it.
		this.ShotsRemaining = this.Play.Duration;
		this.TargetsList = new List<TargetInstance>();
		foreach(Target target in GenerateTargets()) {
			if(target.Type.CountsTowardPlayCompletion)
				PrimaryTargetCount++;
			var targetInstance = new TargetInstance(target, game);
			TargetsList.Add(targetInstance);
			game.Events.PostNotification("GameEventTargetAdded", new Dictionary<string,object> { { "target", targetInstance } });
		}
	}
	
	/// <summary>
	/// Random overrides are applied first and swaps second, so a swap also retypes an override
	/// whose type is one of its keys.
	/// </summary>
	IEnumerable<Target> GenerateTargets() {
		var origTargets = this.Play.Targets;
		if(this.OverrideTypes != null) {
			List<Target> unchangedTargets = new List<Target>(origTargets);
			List<Target> newTargetList = new List<Target>();
			System.Random rand = new System.Random();
			// Extra overrides can't all be placed, so random ones are dropped from the stored list
			// itself until the counts match.
			while(this.OverrideTypes.Count > unchangedTargets.Count)
				this.OverrideTypes.RemoveAt(rand.Next(this.OverrideTypes.Count));
			
			// Each override replaces a different, randomly chosen target and keeps that target's
			// movement; the replaced targets come first. Example: 4 targets and 2 overrides give 2
			// retyped targets, then the 2 untouched ones.
			foreach(TargetType replaceType in this.OverrideTypes) {
				int replaceIndex = rand.Next(unchangedTargets.Count);
				Target hiddenTarget = unchangedTargets[replaceIndex];
				unchangedTargets.RemoveAt(replaceIndex);
				Target changedTarget = new Target(replaceType, hiddenTarget.Movement);
				newTargetList.Add(changedTarget);
			}
			
			newTargetList.AddRange(unchangedTargets);
			origTargets = newTargetList;
		}
		if(this.ChangedTypes != null) {
			List<Target> targets = new List<Target>(origTargets);
			origTargets = targets;
			for(int i = 0, count = targets.Count; i < count; i++) {
				TargetType newType;
				if(ChangedTypes.TryGetValue(targets[i].Type, out newType))
					targets[i] = new Target(newType, targets[i].Movement);
			}
		}
		return origTargets;
	}
	
	public bool DestroyTarget(TargetInstance target) {
		if(TargetsList.Remove(target)) {
			if(target.Target.Type.CountsTowardPlayCompletion)
				PrimaryTargetCount--;
			if(target.Target.Type.CompletesPlay)
				ShotsRemaining = 0;
			return true;
		}
		return false;
	}
	
	void CheckTargetOverrides(TargetSmashGame game) {
		if(!this.SpecialPlay) {
			Belvaren belvaren = Belvaren.Instance;
			int count = belvaren.TargetTypes.Count;
			BelvarenTime time = new BelvarenTime(game.SaveGame, game);
			// Each type's probability is split. Its whole part adds that many overrides, and its
			// fraction adds one more by chance. Example: 2.3 adds two overrides, and adds a third
			// 30% of the time.
			for(int i = 0; i < count; i++) {
				double prob = (double)belvaren.GetValue("TargetOverrides."+i+".Probability", time, game, 0);
				while(prob >= 1.0) {
					this.AddTargetTypeOverride(belvaren.TargetTypes[i]);
					--prob;
				}
				if(UnityEngine.Random.value < prob)
					this.AddTargetTypeOverride(belvaren.TargetTypes[i]);
			}
		}
		
		// Scheduled swaps also apply to special plays, which skip the random overrides above.
		Dictionary<TargetType, TargetType> scheduleOverrides = game.GetTargetStyleOverrides();
		if(scheduleOverrides != null)
			foreach(var typeSwap in scheduleOverrides)
				SwapTargetType(typeSwap.Key, typeSwap.Value);
	}
	
	public bool IsDone {
		get {
						//timesup or no more goal objects
			return ShotsRemaining <= 0 || (PrimaryTargetCount <= 0);
		}
	}
	
	//used for generating RandomOrder collections, to determine if a play can fit at the current play index
	public bool IsValid(TargetSmashGame game) {
		return this.Play.IsValid(game.IsPuckOnFire, game.CurrentArmor != PeriodStats.ArmorType.NoArmor);
	}
	
	public int ActiveTargetCount { get { return TargetsList.Count; } }
	
	public void BeginShot() {
		this.ShotsRemaining--;
	}
}
