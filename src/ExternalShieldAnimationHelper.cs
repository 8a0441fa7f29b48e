/*
 * Plays the assigned particle system on request, and does nothing when none is assigned.
 */
using UnityEngine;

public class ExternalShieldAnimationHelper : MonoBehaviour {

	public ParticleSystem ParticleSystem;

	public void PlayParticles() {
		if (ParticleSystem) {
			ParticleSystem.Play();
		}
	}
}
