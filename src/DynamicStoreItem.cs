using UnityEngine;

/// <summary>
/// A store item view that plays purchase effects (PurchaseTextEffect, PurchaseParticleEffect)
/// held under PurchaseEffects.
/// </summary>
public class DynamicStoreItem : MonoBehaviour
{
	public GameObject PurchaseEffects;

	public void SetPurchaseEffectsEnabled(bool enabled)
	{
		if (PurchaseEffects)
		{
			PurchaseEffects.SetActive(enabled);
		}
	}

	/// <summary>Plays a rewarded video from the store, as the not-enough-currency dialog does.</summary>
	public static void TapjoyDirectPlayVideo(SaveGame saveGame)
	{
		new IncentivizedVideoLoader(saveGame, "shopVideo");
	}
}
