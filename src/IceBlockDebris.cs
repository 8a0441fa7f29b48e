/*
 * Launches one ice chunk away from a blast center by setting its rigidbody velocity: a random
 * speed along the outward direction, random jitter, the parent's velocity, and a fixed sideways
 * and upward push.
 */
using System;
using UnityEngine;

public class IceBlockDebris : MonoBehaviour
{
	private const float MinSpeed = 2.5f;
	private const float MaxSpeed = 5f;
	
	public void ExplodeAwayFrom(Vector3 center, Vector3 parentVelocity)
	{
		// The chunk's true center is its box collider center rotated into world space and added to
		// its position.
		Vector3 localCenter = GetComponent<BoxCollider>().center;
		Vector3 rotatedLocalCenter = transform.rotation * localCenter;
		Vector3 actualCenter = transform.position + rotatedLocalCenter;
		Vector3 direction = actualCenter - center;
		float speed = UnityEngine.Random.Range(MinSpeed, MaxSpeed);
		// If the chunk center is exactly at the blast center, the direction stays zero and only
		// the jitter and pushes move it.
		if(direction.sqrMagnitude > 0f)
		{
			direction.Normalize();
			direction *= speed;
		}
		// Jitter is up to 0.4 per axis scaled by the same speed, so faster chunks also scatter
		// more.
		Vector3 velocity = direction + new Vector3(
			UnityEngine.Random.Range(-0.4f, 0.4f),
			UnityEngine.Random.Range(-0.4f, 0.4f),
			UnityEngine.Random.Range(-0.4f, 0.4f)) * speed;
		velocity += parentVelocity;
		// Pushes x 3 further from zero on its own side, with exactly zero going positive, and
		// always adds 3 upward.
		if(velocity.x < 0f)
		{
			velocity.x -= 3f;
		}
		else
		{
			velocity.x += 3f;
		}
		velocity.y += 3f;
		
		GetComponent<Rigidbody>().velocity = velocity;
	}
}
