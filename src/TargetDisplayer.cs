/*
 * A moving shooting-gallery target. It moves by Velocity each frame and destroys itself once it
 * passes z = ±16 or drops below y = 0. Its collider is off while the puck has hit a wall. A puck
 * hit destroys it, spawns a shatter effect, adds BaseScore, plays a random sound and shows a
 * "+score" text.
 */
using UnityEngine;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class TargetDisplayer : MonoBehaviour
{
	public SharpShotGameSceneAdditions Additions;
	public int BaseScore;
	public GameObject ShatterPrefab;
	public AudioClip[] ShatterSounds;
	public GameObject ScoreEffectPrefab;

	public GameSceneController Controller { get { return Additions.Controller; } }

	public Vector3 Position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public Vector3 Velocity { get; set; }

	void Update()
	{
		Position += Velocity * Time.deltaTime;
		if (Position.z > 16 || Position.z < -16 || Position.y < 0) {
			Object.Destroy(gameObject);
		}

		var collider = GetComponentInChildren<Collider>();
		// This is re-evaluated every frame, so a puck rebounding off a wall cannot score, and the
		// collider returns once ShotFinished clears the flag.
		collider.enabled = !Additions.PuckHitWall;
	}

	void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject == Controller.Puck) {
			// The first contact point serves as the impact point for both the shatter and the
			// score text.
			var impactPoint = collision.contacts[0].point;
			// Unity's Destroy takes effect after the current update, so the lines below can still
			// read this object's transform.
			Object.Destroy(gameObject);
			InstantiateHitAnimation(ShatterPrefab, impactPoint);
			Additions.SharpShotGame.HitTarget(BaseScore);
			PlayRandomShatterSound();
			Additions.EffectQueue.QueueTextEffect(Controller, ScoreEffectPrefab, impactPoint, "+" + BaseScore);
		}
	}

	private void InstantiateHitAnimation(GameObject prefab, Vector3 impactPoint)
	{
		var animation = Object.Instantiate(prefab);
		animation.transform.position = gameObject.transform.position;
		animation.transform.rotation = gameObject.transform.rotation;
		var script = animation.GetComponent<TargetHitEffect>();
		// A prefab without TargetHitEffect is still spawned, just not given the impact data.
		if (script != null) {
			script.Controller = Controller;
			script.ImpactPoint = impactPoint;
			script.Velocity = Additions.Controller.Puck.GetComponent<Rigidbody>().velocity;
		}
	}

	private void PlayRandomShatterSound()
	{
		if (ShatterSounds != null && ShatterSounds.Length > 0) {
			var index = Random.Range(0, ShatterSounds.Length);
			Controller.SoundPlayer.PlayClipAtPoint(ShatterSounds[index], transform.position, 1f, false, SoundPlayer.ClipType.SoundEffect);
		}
	}
}
