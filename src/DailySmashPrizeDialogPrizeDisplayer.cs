/*
 * Shows one daily smash prize in a dialog and builds the animation that tallies it. DisplayPrize
 * must be called first: it picks the aspect matching the prize type, fills its icon, name and
 * count, and stores the prize, count and aspect that GetTallyAnimation later reads. When an item's
 * icon isn't loaded yet, the icon is filled in by IconLoaded once the item posts "ItemIconLoaded".
 * GetTallyAnimation composes particle, number, enable and currency-offset steps from whichever
 * parts the active aspect has set, and flags itself finished when the chain ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using Rebar.Ui;

public class DailySmashPrizeDialogPrizeDisplayer : MonoBehaviour
{
	/// <summary>
	/// Per-prize-type set of display parts; any part left unset in the inspector is skipped when
	/// the tally animation is built.
	/// </summary>
	[Serializable]
	public class DailySmashPrizeAspect : GenericAspect<Prize.Type>
	{
		public SpriteRenderer Icon;
		public ParticleSystem Particle;
		
		public GameObject EnableAfterTally;
		public bool OffsetAfterTally;
		
		public TextBox ItemName;
		public TextBox QuantityText;
		public TextBox TotalQuantityText;
	}
	
	private DailySmashPrizeAspect activeAspect;
	public DailySmashPrizeAspect[] Aspects;
	/// <summary>
	/// Guards the offset notification so it is posted at most once, even if the offset step runs
	/// again.
	/// </summary>
	private bool offsetComplete;
	/// <summary>
	/// Set by the last step of the tally chain; after that GetTallyAnimation returns null.
	/// </summary>
	private bool finishedTallyAnimation;
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private DailySmashPrize Prize;
	private int Count;
	public void DisplayPrize(DailySmashPrize prize, int count)
	{
		this.Prize = prize;
		this.Count = count;
		// If no aspect matches the prize type, nothing is shown and activeAspect keeps its
		// previous value.
		DailySmashPrizeAspect aspect = GenericAspect<Prize.Type>.FindAspect(Aspects, prize.PrizeType);
		if(aspect != null)
		{
			activeAspect = aspect;
			aspect.Use();
			
			switch(prize.PrizeType)
			{
			case global::Prize.Type.Puck:
			case global::Prize.Type.Stick:
				Item item = prize.Item;
				Sprite icon = item.Icon;
				if(icon != null)
				{
					aspect.Icon.sprite = icon;
				}
				else
				{
					// The icon isn't loaded yet, so listen for that item's load notification
					// before asking it to load; IconLoaded then fills the icon.
					NotificationCenter.DefaultCenter.AddObserver(IconLoaded, "ItemIconLoaded", item);
					item.LoadIcon();
				}
				aspect.ItemName.Text = item.Name.ToUpper();
				break;
			case global::Prize.Type.EnergyDrink:
				break;
			}
			
			aspect.QuantityText.Text = count.ToString();
		}
	}
	
	private void IconLoaded(Notification note)
	{
		// Unsubscribes from this sender only, then casts the sender to InventoryItem to read its
		// now-loaded icon.
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ItemIconLoaded", note.Sender);
		activeAspect.Icon.sprite = ((InventoryItem)note.Sender).Icon;
	}
	
	public IAction GetTallyAnimation()
	{
		// Also null when the aspect has no particle, total text, enable object or offset flag,
		// since no step is then built.
		if(finishedTallyAnimation) return null;
		IAction action = null;
		if(activeAspect.Particle != null)
		{
			action = new RunnableAction(delegate() {
				activeAspect.Particle.Play();
			});
		}
		
		if(activeAspect.TotalQuantityText != null)
		{
			// The tally target is the prize count times the quantity per prize, e.g. 3 prizes of
			// 50 give 150.
			IAction next = new TextNumberAction(activeAspect.TotalQuantityText, 1, 0, Count * (int)Prize.Quantity);
			action = next.And(action);
		}
		
		if(activeAspect.EnableAfterTally)
		{
			IAction next = new RunnableAction(delegate() {
				activeAspect.EnableAfterTally.SetActive(true);
				PointsToExperience points = activeAspect.EnableAfterTally.GetComponent<PointsToExperience>();
				if(points)
				{
					points.Points = Count * (int)Prize.Quantity;
				}
			});
			action = next.ButFirst(action);
		}
		
		if(activeAspect.OffsetAfterTally)
		{
			IAction next = new RunnableAction(delegate() {
				string offsetKey = null;
				string balanceKey = null;
				switch(Prize.PrizeType)
				{
				case global::Prize.Type.CurrencyBasic:
					offsetKey = "BasicCurrencyOffset";
					balanceKey = "BasicCurrencyOffsetBalance";
					break;
				case global::Prize.Type.CurrencyPremium:
					offsetKey = "PremiumCurrencyOffset";
					balanceKey = "PremiumCurrencyOffsetBalance";
					break;
				case global::Prize.Type.Experience:
					offsetKey = "ExperienceOffset";
					balanceKey = "ExperienceOffsetBalance";
					break;
				}
				
				// Only basic currency, premium currency and experience have keys; other types post
				// nothing. The posted balance is the same count-times-quantity total.
				if(offsetKey != null && !offsetComplete)
				{
					offsetComplete = true;
					Dictionary<string, object> info = new Dictionary<string, object>
					{
						{ balanceKey, Count * (int)Prize.Quantity }
					};
					
					NotificationCenter.DefaultCenter.PostNotification(offsetKey, this, info);
				}
			});
			action = next.ButFirst(action);
		}
		
		if(action != null)
		{
			// Marks the animation done, so a later call doesn't replay it.
			action = action.ThenRun(delegate() { finishedTallyAnimation = true; });
		}
		
		return action;
	}
}
