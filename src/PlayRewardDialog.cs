/*
 * Displays a prize or reward. The aspect that matches the prize type is enabled and filled in, and
 * the Animator's Open flag drives the open and close animations. Closing only clears that flag;
 * the object is destroyed when CloseFinished is called.
 */
using UnityEngine;
using System;
using Rebar;
using Rebar.Util;

/* 
 * Dialog for handling play rewards.
 * 
 * To instantiate this dialog, use:
 * 
 * MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage("PlayRewardDialog", delegate(GameObject gameObject) {
 *		PlayRewardDialog dialog = gameObject.GetComponent<PlayRewardDialog>();
 *		dialog.ConfigureForPrize(somePrize);
 * }), null);
 *
 * or
 * 
 * MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage("PlayRewardDialog", delegate(GameObject gameObject) {
 *		PlayRewardDialog dialog = gameObject.GetComponent<PlayRewardDialog>();
 *		dialog.ConfigureForReward(someReward);
 * }), null);
 * 
 * depending on whether you have a prize or a reward to convey.
*/
/*
 * PlayRewardDialog.cs
 * 
 * @module Dialog
 * Special attention dialog for queue codes
 *
 */
public class PlayRewardDialog: DialogOld 
{
	[Serializable]
	public class PrizeAspect: GenericAspect<Prize.Type>
	{
		public Rebar.Ui.TextBox QuantityOrNameAndQuantityTextBox;
		public SpriteRenderer Icon;
		public SpriteRenderer FullIcon;
	}
		
	public Animator Animator;
	public ParticleSystem Particles;
	public PrizeAspect[] Aspects;
	
	protected override void AnimateIn()
	{
		this.Animator.SetBool("Open", true);
	}
	
	/// <summary>
	/// The dialog is not destroyed here; destruction waits for CloseFinished.
	/// </summary>
	protected override void AnimateOutAndDestroy(Result result)
	{
		this.Animator.SetBool("Open", false);
	}
	
	public void PlayParticles()
	{
		this.Particles.Play();
	}
	
	public void OpenFinished()
	{
	}
	
	public void CloseFinished()
	{
		GameObject.Destroy(gameObject);
	}
	
	public void ConfigureForPrize(Prize prize)
	{
		SetupWithPrize(prize);
		Message = "code successful!";
	}
	
	/// <summary>
	/// A reward with no prize still gets its message. That message is read from the "text"
	/// configuration entry, with "Thank you for playing!" passed as the fallback.
	/// </summary>
	public void ConfigureForReward(PlayReward reward)
	{
		Prize prize = reward.Prize;
		if (prize != null)
		{
			SetupWithPrize(prize);
		}
		Message = reward.DialogConfiguration.Get("text", "Thank you for playing!");
	}
	
	private void SetupWithPrize(Prize prize)
	{
		PrizeAspect aspect = GenericAspect<Prize.Type>.FindAspect<PrizeAspect>(this.Aspects, prize.PrizeType);
		if (aspect != null)
		{
			aspect.Use();
			String nameAndQuantity;
			// The cases fall through on purpose. Stick sets FullIcon and then continues into Puck,
			// which sets Icon and continues into EnergyDrink, which builds the name. For example,
			// quantity 3 gives "Name x3", while quantity 1 gives just "Name".
			switch (prize.PrizeType)
			{
				case Prize.Type.Stick:
					Stick stick = (Stick)prize.Item;
					stick.LoadFullIcon();
					aspect.FullIcon.sprite = stick.FullIcon;
					goto case Prize.Type.Puck;
				case Prize.Type.Puck:
					Item item = prize.Item;
					item.LoadIcon();
					aspect.Icon.sprite = item.Icon;
					goto case Prize.Type.EnergyDrink;
				case Prize.Type.EnergyDrink:
					nameAndQuantity = prize.Item.Name;
					if (prize.Quantity != 1)
					{
						nameAndQuantity += " x" + prize.Quantity;
					}
					break;
				// Any other prize type shows only its quantity, such as "250".
				default:
					nameAndQuantity = prize.Quantity.ToString();
					break;
			}
			aspect.QuantityOrNameAndQuantityTextBox.Text = nameAndQuantity;
		}
	}
}
