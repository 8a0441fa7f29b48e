/*
 * A target that shatters only on shots with power 3 or more; weaker hits use NonShatterPrefab and
 * the bounce sound. Every hit also spawns a droplet animation and hit particles.
 */
using UnityEngine;
using Rebar.Util;

public class WaterBottleTargetBehavior : TargetBehavior
{
    public GameObject NonShatterPrefab;

    public GameObject DropletAnimationPrefab;

    public GameObject HitParticles;

	protected override void InstantiateHitAnimation (GameObject prefab, Vector3 impactPoint)
	{
		if (UsingAwesomeStick()) {
			base.InstantiateHitAnimation(prefab, impactPoint);
		} else {
			base.InstantiateHitAnimation(NonShatterPrefab, impactPoint);
		}
		// The droplet animation goes at a fixed position, not the impact point; if it has a
		// DestroyOnReset, that gets the scene controller.
		GameObject dropletAnimObj = (GameObject)Instantiate(DropletAnimationPrefab, new Vector3(0, 0, 1), Quaternion.identity);
		var resetter = dropletAnimObj.GetComponent<DestroyOnReset>();
		if (resetter != null) {
			resetter.Game = Controller.Controller;
		}
		Instantiate(HitParticles, impactPoint, Quaternion.identity);
    }

    protected override void PlayShatterSound()
    {
		if (UsingAwesomeStick()) {
			base.PlayShatterSound();
		} else {
			PlayRandomClip(BounceSound);
		}
    }

	private bool UsingAwesomeStick()
	{
		// Power 3 counts, so a power-2 shot takes the non-shatter path.
		return Controller.TargetSmashGame.CurrentShotPower >= 3;
	}
}
