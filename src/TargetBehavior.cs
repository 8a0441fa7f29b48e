using UnityEngine;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// A target shown in the goal. When the puck hits it, the hit takes the current shot power off the
/// target's hit points; a target that breaks shatters (and stops being solid), one that holds
/// bounces the puck off and marks the shot as having touched an iced target.
/// </summary>
public class TargetBehavior : MonoBehaviour
{
	public GameObject ShatterPrefab;
	public GameObject ScoreEffectPrefab;
	public AudioClip[] ShatterSounds;
	public AudioClip[] BounceSound;

	public TargetSmashGameSceneAdditions Controller { get; set; }
	public TargetInstance Target { get; set; }

	private bool broken;

	void OnCollisionEnter(Collision collision)
	{
		if (broken || Target == null || collision.gameObject != Controller.Controller.Puck) return;

		Vector3 impactPoint = collision.contacts.Length > 0 ? collision.contacts[0].point : transform.position;
		Target.ReduceTargetHitPoints(Mathf.Max(1, Controller.TargetSmashGame.CurrentShotPower), impactPoint);
		if (Target.HitPoints <= 0)
		{
			broken = true;
			foreach (var collider in GetComponentsInChildren<Collider>()) collider.enabled = false;
			InstantiateHitAnimation(ShatterPrefab, impactPoint);
			PlayShatterSound();
		}
		else
		{
			if (Controller.PuckAnalyzer != null) Controller.PuckAnalyzer.TouchedIcedTarget = true;
			PlayRandomClip(BounceSound);
		}
	}

	protected virtual void InstantiateHitAnimation(GameObject prefab, Vector3 impactPoint)
	{
		if (prefab == null) return;
		var animation = (GameObject)Object.Instantiate(prefab, transform.position, transform.rotation);
		var effect = animation.GetComponent<TargetHitEffect>();
		if (effect != null)
		{
			effect.Controller = Controller.Controller;
			effect.ImpactPoint = impactPoint;
			effect.Velocity = Controller.Controller.Puck.GetComponent<Rigidbody>().velocity;
		}
	}

	protected virtual void PlayShatterSound()
	{
		PlayRandomClip(ShatterSounds);
	}

	protected void PlayRandomClip(AudioClip[] clips)
	{
		if (clips != null && clips.Length > 0)
		{
			Controller.Controller.SoundPlayer.PlayClipAtPoint(clips[Random.Range(0, clips.Length)], transform.position, 1f, false, SoundPlayer.ClipType.SoundEffect);
		}
	}
}
