/*
 * Sets up a prize effect when its Prize property is assigned: the matching aspect is switched on,
 * tints the glow and shows the item icon, and the name text shows either the item's name or a
 * quantity label for currency and experience prizes.
 */
using UnityEngine;

public class DailySmashPrizeEffect : TargetTextEffect
{
	[System.Serializable]
	public class PrizeEffectAspect : GenericAspect<Prize.Type>
	{
		public SpriteRenderer Icon;
		public Color GlowColor;
	}
	
	public Rebar.Ui.TextBox ItemName;
	public PrizeEffectAspect[] Aspects;
	public SpriteRenderer GlowToTint;
	
	private PrizeEffectAspect activeAspect;
	
	private DailySmashPrize prize;
	
	public DailySmashPrize Prize
	{
		get
		{
			return prize;
		}
		set
		{
			prize = value;
			
			Item item = prize.Item;
			
			// With no matching aspect the glow and icon are left as they were, but the name text
			// is still set below.
			activeAspect = GenericAspect<global::Prize.Type>.FindAspect(Aspects, prize.PrizeType);
			if(activeAspect != null)
			{
				activeAspect.Use();
				
				GlowToTint.color = activeAspect.GlowColor;
				
				if(activeAspect.Icon && item != null)
				{
					// The icon is read right after the load call, so it may still be null if
					// loading doesn't finish at once.
					item.LoadIcon();
					activeAspect.Icon.sprite = item.Icon;
				}
			}
			
			if(item != null)
			{
				ItemName.Text = item.Name;
			}
			else if(prize.PrizeType == global::Prize.Type.CurrencyBasic)
			{
				// Plural only above one: quantity 1 gives "+1 Silver Puck", 5 gives "+5 Silver
				// Pucks". Experience is never pluralized.
				ItemName.Text = "+" + prize.Quantity + " Silver Puck" + ((int)prize.Quantity > 1 ? "s" : string.Empty);
			}
			else if(prize.PrizeType == global::Prize.Type.CurrencyPremium)
			{
				ItemName.Text = "+" + prize.Quantity + " Gold Shield" + ((int)prize.Quantity > 1 ? "s" : string.Empty);
			}
			else if(prize.PrizeType == global::Prize.Type.Experience)
			{
				ItemName.Text = "+" + prize.Quantity + " EXP";
			}
		}
	}
}
