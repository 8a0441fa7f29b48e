using System;

using UnityEngine;

using Rebar.Ui;
using Rebar.Sauron.TeamPlay;


public class TeamPlayPrizeDisplayer : MonoBehaviour {

	[Serializable]
	public class PrizeAspect : GenericAspect<Prize.Type> {
		/// <summary>
		/// Gets or sets the sprite to display on plates for this typeof prize.
		/// </summary>
		public SpriteRenderer Icon = null;
	}

	/// <summary>
	/// Gets or sets the prize condition text.
	/// </summary>
	public TextBox ConditionText = null;

	/// <summary>
	/// Gets or sets the prize quantity text.
	/// </summary>
	public TextBox QuantityText = null;

	/// <summary>
	/// Gets or sets the prize aspects.
	/// </summary>
	public PrizeAspect[] Aspects = null;

	/// <summary>
	/// Gets the active aspect set.
	/// </summary>
	private PrizeAspect ActiveAspect = null;

	public void DisplayPrize(TeamPlayPrizeGroup group) {
		// A missing or empty group hides the panel, which is how the controller clears it.
		if (group == null || group.Prizes.Length == 0) {
			gameObject.SetActive(false);
			return;
		}
		// Only the first prize sets the type, quantity and icon for the whole group.
		Prize.Type type = group.Prizes[0].PrizeType; // Assume all are the same
		ActiveAspect = GenericAspect<Prize.Type>.FindAspect(Aspects, group.Prizes[0].PrizeType);
		if (ActiveAspect == null) {
			// No aspect for this prize type, so hide
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		ActiveAspect.Use();

		if (ConditionText) {
			ConditionText.Text = group.Display;
		}

		var quantity = (int)group.Prizes[0].Quantity;
		// Currency amounts show as a plain number; an item shows "x" and a count, or nothing when
		// the count is 1.
		if (type == Prize.Type.CurrencyBasic || type == Prize.Type.CurrencyPremium || type == Prize.Type.None) {
			QuantityText.Text = quantity.ToString();
		} else if (quantity != 1) {
			QuantityText.Text = "x" + quantity;
		} else {
			QuantityText.Text = string.Empty;
		}

		if (ActiveAspect.Icon != null) {
			group.Prizes[0].Item.LoadIcon();
			ActiveAspect.Icon.sprite = group.Prizes[0].Item.Icon;
		}
  }
}
