/*
 * Shows the first prize of a prize group. It hides itself for a null or empty group or for a prize
 * type with no matching aspect. Otherwise it applies that aspect and sets the condition text,
 * quantity and icon.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class TournamentPrizeDisplayer : MonoBehaviour
{
	[System.Serializable]
	public class PrizeAspect : GenericAspect<Prize.Type>
	{
		public Image Icon;
	}
	
	public Text ConditionText;
	public Text QuantityText;

	public PrizeAspect[] Aspects;
	private PrizeAspect ActiveAspect;
	
	public void DisplayPrize(TeamPlayPrizeGroup group)
	{
		if (group == null || group.Prizes.Length == 0)
		{
			gameObject.SetActive(false);
			return;
		}
		
		Prize.Type prizeType = group.Prizes[0].PrizeType;
		
		ActiveAspect = GenericAspect<Prize.Type>.FindAspect<PrizeAspect>(Aspects, group.Prizes[0].PrizeType);
		if (ActiveAspect == null)
		{
			gameObject.SetActive(false);
			return;
		}
		else
		{
			gameObject.SetActive(true);
		}
		
		ActiveAspect.Use();
		
		if (ConditionText)
		{
			ConditionText.text = group.Display;
		}
		// Currencies and coin packs show the plain amount with separators, so 2500 shows "2,500".
		// Other items show "x3" for 3 and nothing for exactly 1.
		int quantity = (int)group.Prizes[0].Quantity;
		if (prizeType == Prize.Type.CurrencyBasic || prizeType == Prize.Type.CurrencyPremium || prizeType == Prize.Type.CoinPack)
		{
			QuantityText.text = quantity.ToString("N0");
		}
		else if (quantity != 1)
		{
			QuantityText.text = "x" + quantity;
		}
		else
		{
			QuantityText.text = string.Empty;
		}
		
		if (ActiveAspect.Icon != null)
		{
			// The icon is loaded before Icon is read, so the sprite is available when it is
			// assigned.
			group.Prizes[0].Item.LoadIcon();
			ActiveAspect.Icon.sprite = group.Prizes[0].Item.Icon;
		}
	}
}
