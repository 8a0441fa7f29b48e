/*
 * A breakable block with 6 hit points that may hold a Prize. Each effective hit posts a damaged or
 * broken notification carrying the old HP and the hit point. Damage is tallied per shot, and the
 * tally is cleared on every game reset.
 */
using Rebar.Util;

using UnityEngine;

public class IceBlock {
	public const string BrokenNotification = "IceBlockBroken";
	public const string DamagedNotification = "IceBlockDamaged";
	
	public const string OldHPKey = "oldHP";
	public const string DamageLocationKey = "location";
	
	public IceBlock (Game game, Prize prize = null) {
		this.Game = game;
		this.Prize = prize;
		this.HitPoints = 6;
		NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", game.Events);
	}
	
	public int HitPoints { get; private set; }
	
	int damageThisShot = 0;
	
	public readonly Prize Prize;
	public readonly Game Game;
	
	public virtual void TakeDamage(int amount, Vector3 pointForAnimations) {
		if(this.Game.GameOver)
			return;
		
		// Hits within one shot don't stack; only damage above what was already taken this shot
		// applies. Example: a 3 hit and then a 4 hit remove 3 HP, then 1 HP.
		amount -= damageThisShot;
		if(amount > 0 && HitPoints > 0) {
			if(amount > HitPoints)
				amount = HitPoints;
			this.damageThisShot += amount;
			var userInfo = new System.Collections.Generic.Dictionary<string, object>(){ {OldHPKey, this.HitPoints}, {DamageLocationKey, pointForAnimations} };
			HitPoints -= amount;
			if(HitPoints <= 0)
				NotificationCenter.DefaultCenter.PostNotification(BrokenNotification, this, userInfo);
			else
				NotificationCenter.DefaultCenter.PostNotification(DamagedNotification, this, userInfo);
		}
	}
	
	void Reset(Notification note) {
		this.damageThisShot = 0;
	}
}
