using UnityEngine;

/// <summary>
/// A dialog that plays when players first enter a team play tournament.
/// It uses a <see cref="TeamPlayBonusSpinController"/> to award a bonus.
/// </summary>
public class TeamPlayJoinBonusDialog : DialogOld {

	/// <summary>
	/// Gets or sets the animator used to fade the dialog in and out.
	/// </summary>
	public Animator Animator = null;

	/// <summary>
	/// Gets or sets the spinner used to award bonuses.
	/// </summary>
	public TeamPlayBonusSpinController Spinner = null;

	/// <summary>
	/// Gets the saved game this dialog works against.
	/// </summary>
	private SaveGame SaveGame;

	/// <summary>
	/// Sets up the dialog.
	/// </summary>
	/// <param name="saveGame">The saved game.</param>
	public void SetupDialog(SaveGame saveGame) {
		// Setup bonuses
		var pucks = Belvaren.Instance.Inventory.GetItems(typeof(Puck));
		// Every puck and stick in the inventory becomes a spinner slot, so the number of slots
		// grows with the inventory, plus the two currency slots added below.
		var sticks = Belvaren.Instance.Inventory.GetItems(typeof(Stick));
		foreach (var puck in pucks) {
			Spinner.AddPrizeBonus(ConvertInventoryToPrize(puck));
		}
		foreach (var stick in sticks) {
			Spinner.AddPrizeBonus(ConvertInventoryToPrize(stick));
		}
		Spinner.AddPrizeBonus(new TeamPlayBonusSpinController.TeamPlayEntryPrizeBonus {
			Type = TeamPlayBonusSpinController.PrizeType.PremiumCurrency,
			Quantity = GameplayConfigurationConstants.Instance.TeamPlayPremiumEntryBonus
		});
		Spinner.AddPrizeBonus(new TeamPlayBonusSpinController.TeamPlayEntryPrizeBonus {
			Type = TeamPlayBonusSpinController.PrizeType.BasicCurrency,
			Quantity = GameplayConfigurationConstants.Instance.TeamPlayBasicEntryBonus
		});
		// This must run after every AddPrizeBonus call, so the currency slots are shuffled in with
		// the item slots and get their icons too.
		Spinner.LoadIconsAndRandomizeList();

		// Setup self
		Spinner.Dialog = this;
		// PrizeSelected awards against this field, so it has to be set before the spinner can pick
		// a prize.
		SaveGame = saveGame;
		// Escape closing and the first button are both turned off here, so the player cannot leave
		// before the spin finishes.
		CanCloseWithEscape = false;
		Buttons[0].enabled = false;
	}

	/// <summary>
	/// Animates the dialog in.
	/// </summary>
	protected override void AnimateIn() {
		Animator.SetTrigger("open");
	}

	/// <summary>
	/// Animate the dialog out and then destroys it.
	/// </summary>
	protected override void AnimateOutAndDestroy(Result result) {
		// The object is only destroyed later, when the close animation calls CloseFinished; if
		// that event is missing, the dialog stays in the scene.
		Animator.SetTrigger("close");
	}

	/// <summary>
	/// Converts inventory items into prizes.
	/// </summary>
	/// <param name="item">The item to convert.</param>
	/// <returns>The converted prize.</returns>
	private TeamPlayBonusSpinController.TeamPlayEntryPrizeBonus ConvertInventoryToPrize(InventoryItem item) {
		// Every item prize has the same fixed quantity of 6, whatever item it is.
		return new TeamPlayBonusSpinController.TeamPlayEntryPrizeBonus {
			Item = item,
			Quantity = 6,
			Type = TeamPlayBonusSpinController.PrizeType.Item
		};
	}

	/// <summary>
	/// Triggered by an animation event when the dialog is done opening.
	/// </summary>
	public void OpenFinished() {
        // Do Nothing
	}

	/// <summary>
	/// Triggered by an animation event when the dialog is closed
	/// </summary>
	public void CloseFinished() {
		Object.Destroy(gameObject);
	}

	/// <summary>
	/// Triggered by a callback in the spinner when the prize is picked.
	/// This just awards the prize.
	/// </summary>
	/// <param name="bonus">The prize that was picked.</param>
	public void PrizeSelected(TeamPlayBonusSpinController.TeamPlayEntryPrizeBonus bonus) {
		// The prize goes to the save game given to SetupDialog; this will fail if SetupDialog was
		// never called.
		bonus.Award(SaveGame);
	}

	/// <summary>
	/// Triggered by a call back in the button from the properties panel.
	/// Dismisses the dialog.
	/// </summary>
	public void Continue() {
		Dismiss();
	}
}
