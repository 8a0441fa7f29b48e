/*
 * Ice block whose hit points never reach zero from TakeDamage: a hit that would finish it is cut
 * to zero damage, and the damaged notification is posted with its current hit points and hit
 * location.
 */
using System.Collections.Generic;
using UnityEngine;

public class BottleBashIceBlock : IceBlock {
	public BottleBashIceBlock(Game game, Prize prize) : base(game, prize) { }

	public override void TakeDamage (int amount, Vector3 pointForAnimations)
	{
		// At 1 HP every hit is blocked; otherwise, for example, 3 HP taking 3 damage is blocked
		// too, since 3 - 3 <= 0.
		if(HitPoints <= 1 || HitPoints - amount <= 0)
		{
			amount = 0;
			Dictionary<string, object> damagedUserInfo = new Dictionary<string, object> {
				{ IceBlock.OldHPKey, HitPoints },
				{ IceBlock.DamageLocationKey, pointForAnimations }
			};
			Rebar.Util.NotificationCenter.DefaultCenter.PostNotification (IceBlock.DamagedNotification, this, damagedUserInfo);
		}
		base.TakeDamage (amount, pointForAnimations);
	}
}
