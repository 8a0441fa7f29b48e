using Rebar;
using UnityEngine;

/* Contains the purchase particle effect*/
public class PurchaseParticleEffect : MonoBehaviour, IPurchaseEffect
{
	public ParticleSystem Particle;
	
	void IPurchaseEffect.Purchased(StoreItem item)
	{
		Particle.Play();
	}
}
