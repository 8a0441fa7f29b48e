/*
 * Shatters a target on spawn: each rigidbody piece in its hierarchy gets a velocity that fades
 * with distance from the impact point, and a game reset destroys the object.
 */
using Rebar.Util;

using UnityEngine;

public class ShatterOnStart : TargetHitEffect {
	const float MaxExplosionVelocity = 0.2f;
	const float MinExplosionVelocity = 0.01f;

	void Start() {
		NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", Controller.Events);
		ExplodeRecursive(transform, ImpactPoint, this.Velocity, 1.0f);
	}

	void Reset(Notification note) {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		Destroy (gameObject);
	}

	void ExplodeRecursive(Transform transform, Vector3 center, Vector3 velocity, float falloffDistance) {
		Rigidbody body = transform.GetComponent<Rigidbody>();
		if (body != null) {
			Vector3 offset = transform.position + ((BoxCollider)transform.GetComponent<Collider>()).center - center;
			float distanceSquared = offset.sqrMagnitude;
			// Speed falls from 0.2 to 0.01 of the hit velocity as squared distance nears the
			// squared falloff; a piece 0.5 from the impact with falloff 1 gets 0.2 - 0.19 * 0.25 =
			// 0.1525.
			float velocityMultiplier = Mathf.Lerp(MaxExplosionVelocity, MinExplosionVelocity, Mathf.Clamp01(distanceSquared / (falloffDistance * falloffDistance)));
			
			Vector3 finalVelocity = velocity * velocityMultiplier;
			// Adds an outward push along the offset, skipped for pieces almost at the center,
			// where the direction is undefined.
			if (distanceSquared > 1e-06f) {
				finalVelocity += finalVelocity.magnitude * offset / Mathf.Sqrt(distanceSquared) * 0.5f;
			}

			body.velocity = finalVelocity;
		}

		foreach (Transform child in transform) {
			ExplodeRecursive(child, center, velocity, falloffDistance);
		}
	}
}
