/*
 * Tracks a spawned target's remaining hit points, announces damage through the default
 * notification center and hands broken targets to the game's HitTarget.
 */
using UnityEngine;

public class TargetInstance
{
  public const string BrokenNotification = "TargetInstanceBroken";

  public const string DamagedNotification = "TargetInstanceDamaged";

  public const string OldHPKey = "oldHP";

  public const string DamageLocationKey = "location";


  public readonly Target Target;

	public Vector3 Position;

	public readonly TargetSmashGame Game;

	public int HitPoints { get; private set; }

	public TargetInstance(Target targetToSpawn, TargetSmashGame game)
	{
		this.Target = targetToSpawn;
		this.HitPoints = targetToSpawn.Type.HP;
		this.Game = game;
  }

	public void ReduceTargetHitPoints(int amount, Vector3 pointForAnimations)
	{
    // Built before the subtraction so the oldHP entry holds the value from before the damage.
    var payload = new System.Collections.Generic.Dictionary<string, object> {
      { OldHPKey, this.HitPoints },
      { DamageLocationKey, pointForAnimations }
    };
    
    this.HitPoints -= amount;
		// Zero or below counts as broken, and hit points may go negative: 2 HP hit for 5 leaves
		// -3.
		if (this.HitPoints <= 0)
		{
			Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(BrokenNotification, this, payload);
			this.Game.HitTarget(this, pointForAnimations);
		}
		else
		{
      Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(DamagedNotification, this, payload);
		}
	}
}
