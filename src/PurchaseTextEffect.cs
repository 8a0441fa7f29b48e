/*
 * Plays a purchase animation clip and shows a quantity formatted through Format. FinishAnimation
 * turns the displayer's purchase effects back off.
 */
using UnityEngine;
using System;
using Rebar;
using Rebar.Ui;

/* Contains the text of the purchase effect */
public class PurchaseTextEffect : MonoBehaviour, IPurchaseEffect 
{
	public string ClipNameToPlay;
	public DynamicStoreItem Displayer;
	public string Format;
	
	void IPurchaseEffect.Purchased(StoreItem item)
	{
		this.GetComponent<Animator>().Play(this.ClipNameToPlay);
		String value = "0";
		// Only a bundle with contents supplies a value, taken from its first entry; otherwise "0"
		// is inserted.
		if (item is StoreItemBundle && ((StoreItemBundle)item).Contents.Length > 0)
		{
			value = ((StoreItemBundle)item).Contents[0].QuantityDisplay;
		}
		
		this.GetComponent<TextBox>().Text = String.Format(this.Format, value);
	}
	
	public void FinishAnimation()
	{
		this.Displayer.SetPurchaseEffectsEnabled(false);
	}
}
