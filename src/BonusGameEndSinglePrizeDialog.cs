/*
 * Shows how a bonus game ended: a won prize, a loss with tries left, or a loss with no tries left.
 * It does this by picking one aspect per situation and one per prize kind, then filling in the
 * icon and texts. ConfigureForPrize must run before the dialog animates, because
 * AddDialogAnimations reads the dialog aspect that it sets. A loss with tries left starts
 * preloading an incentivized video. WatchVideoAndTryAgain plays that video, or offers a
 * silver-puck purchase when no video is available, and on success clears the season's
 * FinishedBonusGame flag before calling Continue.
 */
using System;
using Rebar.Util;
using Rebar.Ui;
using UnityEngine;
using Rebar.Sauron;

using Object = UnityEngine.Object;
using static Rebar.Ui.RunnableAction;

public class BonusGameEndSinglePrizeDialog : GameSceneDialogScreen
{

	/// <summary>
	/// The ad point is shared by the preload in ConfigureForNoPrize and the loader in
	/// WatchVideoAndTryAgain, so both use the same placement.
	/// </summary>
	private const string AdPointName = "replayBonusGameVideo";

	/// <summary>
	/// Each value selects one entry of DialogAspects through GenericAspect.FindAspect.
	/// </summary>
	public enum Situation
	{
		Won,
		LostTryAgain,
		LostNoMoreTries,
	}

	[Serializable]
	public class PrizeAspect : GenericAspect<Prize.Type>
	{
		public SpriteRenderer Icon;
	}

	[Serializable]
	public class DialogAspect : GenericAspect<Situation>
	{
		public TextBox ItemName;
		public TextBox ItemDescription;
		public ParticleSystem[] PlayWhenOpenFinishes;
		/// <summary>
		/// Indicators are filled left to right. The count is MaxBonusGameTries minus
		/// BonusGameTries, so with a maximum of 3 and 1 try recorded, the first two are filled.
		/// </summary>
		public IndicatorSprite[] RetryIndicators;
	}

	public override string DialogID
	{
		get { return "BonusGameEndSinglePrizeDialog"; }
	}

	public PrizeAspect[] PrizeAspects;
	public DialogAspect[] DialogAspects;
	/// <summary>
	/// DisplayGameEndScreen sets this before ConfigureForPrize. It is shown in the no-video offer
	/// and spent as basic currency.
	/// </summary>
	public SecureValue ReplayCost;

	/// <summary>
	/// Both active aspects stay null until ConfigureForPrize runs, and every later member reads
	/// them without a null check.
	/// </summary>
	private PrizeAspect ActivePrizeAspect;
	private DialogAspect ActiveDialogAspect;

	protected override void AddDialogAnimations ()
	{
		// Queues one action on ActionRunner that starts every listed particle system, and adds it
		// ahead of the base class animations.
		if (ActiveDialogAspect.PlayWhenOpenFinishes != null && ActiveDialogAspect.PlayWhenOpenFinishes.Length > 0) {
			ActionRunner.AddAction(new DoAction(() =>
			    {
		    foreach (var system in ActiveDialogAspect.PlayWhenOpenFinishes) {
		    	system.Play();
		    }
			}));
		}

		base.AddDialogAnimations();
	}

	public void ConfigureForPrize(BonusGamePrize prize)
	{
		// A null prize means the game was lost, so only the loss aspect and the retry indicators
		// are set up.
		if (prize == null) {
			ConfigureForNoPrize();
		} else {
			ChooseDialogAspect(Situation.Won);
			ActivePrizeAspect = GenericAspect<Prize.Type>.FindAspect<PrizeAspect>(PrizeAspects, prize.PrizeType);
			ActivePrizeAspect.Use();

			// Prize kinds without a case here keep the texts that the chosen aspect already has.
			switch (prize.PrizeType) {
			case Prize.Type.Bundle:
				StoreItemBundle bundle = prize.BundleItem;
				bundle.LoadIcon();
				// A missing bundle icon is only logged, and the null sprite is still assigned.
				if (bundle.Icon == null) {
					Debug.Log("Icon is missing");
				}
				ActivePrizeAspect.Icon.sprite = bundle.Icon;
				ActiveDialogAspect.ItemName.Text = bundle.Name;
				ActiveDialogAspect.ItemDescription.Text = bundle.Description;
				break;
			case Prize.Type.Puck:
			case Prize.Type.Stick:
				Item item = prize.Item;
				item.LoadIcon();
				ActivePrizeAspect.Icon.sprite = item.Icon;
				ActiveDialogAspect.ItemName.Text = item.Name;
				ActiveDialogAspect.ItemDescription.Text = item.Description;
				break;
			case Prize.Type.CurrencyBasic:
				// Quantity is cast to int only for the plural test, so a quantity of 5 gives "5
				// silver pucks" and 1 gives "1 silver puck".
				ActiveDialogAspect.ItemName.Text = prize.Quantity + " silver puck" + ((int)prize.Quantity == 1 ? string.Empty : "s");
				ActiveDialogAspect.ItemDescription.Text = "Way to go!";
				// Bullseye games replace the description after the default has been set.
				if (Controller.Game as BullseyeGame != null) {
					ActiveDialogAspect.ItemDescription.Text = "Your points have been turned into silver pucks! Way to go!";
				}
				break;
			case Prize.Type.CurrencyPremium:
				ActiveDialogAspect.ItemName.Text = prize.Quantity + " gold shield" + ((int)prize.Quantity == 1 ? string.Empty : "s");
				ActiveDialogAspect.ItemDescription.Text = "Way to go!";
				break;
			case Prize.Type.EnergyDrink:
				ActiveDialogAspect.ItemName.Text = "energy drink";
				ActiveDialogAspect.ItemDescription.Text = "Restores 1 stamina";
				break;
			case Prize.Type.Experience:
				ActiveDialogAspect.ItemName.Text = prize.Quantity + " xp";
				ActiveDialogAspect.ItemDescription.Text = "Way to go!";
				break;
			}

			// Currencies and experience already print their quantity and bundles take no prefix. Other kinds get
			// a count prefix, so 2 energy drinks become "2x energy drink".
			if ((int)prize.Quantity != 1
			    && prize.PrizeType != Prize.Type.CurrencyBasic
			    && prize.PrizeType != Prize.Type.CurrencyPremium
			    && prize.PrizeType != Prize.Type.Experience
			    && prize.PrizeType != Prize.Type.Bundle) {

				ActiveDialogAspect.ItemName.Text = prize.Quantity + "x " + ActiveDialogAspect.ItemName.Text;
			}
		}

		if (ActiveDialogAspect.RetryIndicators != null) {
			// This runs for wins and losses alike, so the indicators always reflect the saved try
			// count.
			int filledCount = SeasonData.MaxBonusGameTries - Controller.SaveGame.GameData.Season.BonusGameTries;
			for (int i = 0; i < ActiveDialogAspect.RetryIndicators.Length; i++) {
				ActiveDialogAspect.RetryIndicators[i].SetState(i < filledCount ? 1 : 0);
			}
		}
	}

	private void ConfigureForNoPrize()
	{
		Situation situation;

		// Fewer recorded tries than the maximum means a retry is possible, so the video is
		// preloaded now to be ready if the player asks for it.
		if (Controller.SaveGame.GameData.Season.BonusGameTries < SeasonData.MaxBonusGameTries) {
			situation = Situation.LostTryAgain;
			AdManager.Instance.EnsureIncentivizedInterstitialLoading(AdPointName);

        } else {
			situation = Situation.LostNoMoreTries;
		}

		ChooseDialogAspect(situation);
	}

	private void ChooseDialogAspect(Situation situation)
	{
		ActiveDialogAspect = GenericAspect<Situation>.FindAspect<DialogAspect>(DialogAspects, situation);
		ActiveDialogAspect.Use();
	}

	public void WatchVideoAndTryAgain()
	{
		var saveGame = Controller.SaveGame;
        // Completed retries at once. ContentUnavailable re-shows the HUD and offers a paid replay.
        // Any other result does nothing.
        IncentivizedVideoLoader loader = new IncentivizedVideoLoader(saveGame, AdPointName, (result) =>
		{
			if (result == IncentivizedAdResult.Completed) {
				TryAgain();
			} else if (result == IncentivizedAdResult.ContentUnavailable) {
				Controller.Hud.gameObject.SetActive(true);

				string currencyName = "Silver Pucks";
				var currency = saveGame.Currency.Basic;
				MessageQueue.GameMessages.QueueMessage(new DialogMessage(
					"A video couldn't be loaded at this time. Would you like to spend " + ReplayCost + " " + currencyName + " to play again instead?",
					"No Video", "Yes", "No"
					),
				                                       delegate (MessageQueue.MessageResult dialogResult) {
						// Result 0 is the first button, "Yes". If the spend fails, the error is
						// given the shortfall: a cost of 50 with a balance of 20 reports 30.
						if (dialogResult.Result == 0) {
							if (currency.Spend((int)ReplayCost, -2, 1, saveGame, "Daily Smash Dialog")) {
								TryAgain();
							} else {
								new PurchaseResultError(currency.CurrencyType, (int)ReplayCost - currency.Balance, "Daily Smash Dialog").HandlePurchaseResult(saveGame);
							}
						}
					});
			}
		});
	}

	private void TryAgain()
	{
		// The flag is cleared before Continue, so DialogsFinishedAfterGame takes the branch that
		// builds a new game instead of returning to the ladder.
		Controller.SaveGame.GameData.Season.FinishedBonusGame = false;
		Continue();
	}
}
