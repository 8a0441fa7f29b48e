/*
 * Redeems a typed promo code when the user confirms. Setup must run first, because the save game
 * and HUD it stores are used during redemption. The code is normalized and looked up; failures
 * queue an explanatory game message, and a success either shows a reward dialog or applies a sale
 * and opens the store.
 */
using UnityEngine;
using System;

public class PromoRedemptionDialog : DialogOld 
{
	/*
	 * Prompts the user to enter a prize code to receive a prize.
	 */
	
	private string redemptionCode;
	public Rebar.Ui.TextBox InputTextBox;
	
	private SaveGame SaveGame;
	private Hud Hud;

	#region UI feedback
	
	//inherits from dialog
	public override void Yes()
	{
		base.Yes();
		VerifyCode();
	}
	#endregion
	
	public void Setup(SaveGame saveGame, Hud hud)
	{
		this.SaveGame = saveGame;
		this.Hud = hud;
	}
	
	private void VerifyCode()
	{
		string inputCode = this.InputTextBox.Text;
		// The same normalized form is used for the lookup and for the redeemed analytics event.
		PromoCode promo = Belvaren.Instance.PromoCodes.GetWithCode(PromoCode.ConvertToNonCaseSensitiveFormat(inputCode));
		if (promo != null)
		{
			PromoCode.ConsumeResult consumeResult = promo.Consume(this.SaveGame);
			switch (consumeResult)
			{
				case PromoCode.ConsumeResult.Duplicate:
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("thanks for trying, but you already used this code", string.Empty, "OK", null, null));
					AnalyticsEvents.TelratraPromoCodeRedemptionFailed();
					break;
				case PromoCode.ConsumeResult.Expired:
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("thanks for trying, but this code is expired", string.Empty, "OK", null, null));
					AnalyticsEvents.TelratraPromoCodeRedemptionFailed();
					break;
				case PromoCode.ConsumeResult.NotStarted:
					DateTime start = promo.StartingDate.ToLocalTime();
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("thanks for trying, but this code is not valid until " + start.ToShortTimeString() + " on " + start.ToShortDateString(), string.Empty, "OK", null, null));
					AnalyticsEvents.TelratraPromoCodeRedemptionFailed();
					break;
				// Any consume result other than the three failures counts as redeemed.
				default:
					AnalyticsEvents.TelratraPromoCodeRedeemed(PromoCode.ConvertToNonCaseSensitiveFormat(inputCode));
					switch(promo.Type)
					{
						case PromoCode.PromoType.Award:
							// The award is granted inside the configure callback, so it happens
							// only once the reward dialog prefab is loaded for display.
							MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("PlayRewardDialog", delegate(GameObject go) {
								PlayRewardDialog dialog = go.GetComponent<PlayRewardDialog>();
								dialog.ConfigureForPrize(promo.Award);
								promo.Award.Award(this.SaveGame);
							}, false));
							break;
						default:
							promo.ApplySale(this.SaveGame);					
							this.Hud.OpenStore(promo.GetSaleStoreItem(), "PromoCode");
							break;
					}
					break;
			}
		}
		else
		{
			// An unknown code records no analytics event.
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("thanks for trying, but that code is invalid", string.Empty, "OK", null, null));
		}
	}
}
