/*
 * Runs the screen shown between periods, where the next player can pick a puck and a stick powerup
 * before continuing. Setup shows the upcoming period, sets each slot's Select or Reselect button,
 * and disables puck selection until the powerup tutorial has been seen. The queued animations then
 * check inventory, open the tutorial hint and offer store hints. Pickers are created from prefabs,
 * with the overlay raised while one is open and lowered when it closes. Chosen items pass through
 * perk usage warnings before being assigned to the next player. showingHint blocks Continue while
 * a hint is pending.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class PeriodOneTwoOverScreen : PeriodOverScreen {
	[System.Serializable]
	public struct PowerupUI {
		public GameObject PickerPrefab;
		public GameObject SelectButton;
		public GameObject ReselectButton;
		public SpriteRenderer SelectedIcon;
	}
	
	/// <summary>
	/// Inventory item IDs offered by the streak and loss-streak hints.
	/// </summary>
	private const int StickHotShot = 1001;
	private const int PuckEmber = 2002;
	private const int PuckMercury = 2004;

	/// <summary>
	/// Indices into PowerupItems, so the inspector array must hold the puck entry first and the
	/// stick entry second.
	/// </summary>
	private const int PuckPowerupIndex = 0;
	private const int StickPowerupIndex = 1;

	public SpriteRenderer PeriodRenderer;
	public Sprite[] PeriodSprites;

	/// <summary>
	/// Keep a reference to the popped-up dialog so we can tell it to close if the user taps
	/// on the main period over screen.
	/// </summary>
	private GameObject showingDialog;

	/// <summary>
	/// Wether or not we're showing a hint.
	/// </summary>
	private bool showingHint;

	// The order in the overlay layer so that we know when it needs to be changed.
	private int InitialOverlayOrder = -1;
	/// <summary>
	/// ReorderOverlay shifts the overlay by the gap between these orders, +20 from -1 to 19 when a
	/// picker opens and -20 back when it closes.
	/// </summary>
	private int FinalOverlayOrder = 19;

	public PowerupUI[] PowerupItems;

	protected override void SetupDialog ()
	{
		base.SetupDialog ();

		TargetSmashGame game = (TargetSmashGame) Controller.Game;

		// NextPeriod indexes PeriodSprites with no bounds check.
		PeriodRenderer.sprite = PeriodSprites[game.NextPeriod];

		PowerupItems[PuckPowerupIndex].SelectButton.GetComponent<SpriteButton>().Disabled = ! game.SaveGame.Prefs.GetHasSeenTutorial("UsePowerupsTutorialDialog");

		ConfigureButton(PuckPowerupIndex, NextPlayer.Puck, Puck.DefaultPuck);
		ConfigureButton(StickPowerupIndex, NextPlayer.Stick, Stick.DefaultStick);

		// While the tutorial is unseen this starts true, so Continue stays blocked until
		// HintHidden clears it on "PeriodEndHintHidden".
		showingHint = !game.SaveGame.Prefs.GetHasSeenTutorial("UsePowerupsTutorialDialog");
	}

	protected Player NextPlayer {
		get {
			return Controller.Game.Players[Controller.Game.NextPlayer];
		}
	}
	
	protected override void AddDialogAnimations ()
	{
		base.AddDialogAnimations ();

		// Each check queues its work on ActionRunner, so it runs after the base dialog animations
		// already queued.
		CheckForPuckStickHint();
		CheckForGreatOrFireStreak();
		CheckForGameOverHint();
	}

	private void CheckForPuckStickHint() {
		ActionRunner.AddAction (new RunnableAction.DoAction (delegate {

			TargetSmashGame game = (TargetSmashGame) Controller.Game;
			CheckInventory();

			if (! game.SaveGame.Prefs.GetHasSeenTutorial("UsePowerupsTutorialDialog")) {
				// Registered before the hint loads, so hiding the hint clears showingHint through
				// HintHidden.
				NotificationCenter.DefaultCenter.AddObserver(HintHidden, "PeriodEndHintHidden");

				PrefabLoader.Load("tutorial_experiment", delegate(GameObject loadedObject) {
					loadedObject = Instantiate(loadedObject) as GameObject;
					loadedObject.transform.SetParent(transform.parent);
					PeriodEndHint hint = loadedObject.GetComponent<PeriodEndHint>();
					hint.Controller = Controller;

					// If the stick tutorial was already seen, the hint is told the stick was
					// chosen before it is told about the puck.
					if (game.SaveGame.Prefs.GetHasSeenTutorial("UseStickTutorialDialog")) {
						hint.ChoseStick(null);
					}

					hint.ChosePuck(null);
				});
			}
		}));
	}

	private void CheckForGreatOrFireStreak() {
		TargetSmashGame game = (TargetSmashGame) Controller.Game;
		
		int level = ExperienceManager.LevelForExperience(game.SaveGame.GameData.PlayerAttributes.Experience);

		// The fire-streak hint needs the next player to have finished a period, a current streak
		// at least as long as their on-fire threshold, and an experience level above 2.
		if (game.GetPeriodsFinished(game.NextPlayer) >= 1 && game.GetCurrentStreakLength(game.NextPlayer) >= game.GetStreakLengthForPuckToStartOnFire(game.NextPlayer) && level > 2) {
			DisplayStreakHint("tutorial_puckonfire", PuckEmber);
		}
	}

	private void DisplayStreakHint(string dialogName, int itemID) {
		// The counter throttles the hint: at 0 it shows and resets to 5, the next five qualifying
		// calls count 5 down to 0, and the sixth shows it again.
		if (Controller.SaveGame.PreferencesData.GreatStreakHintCounter == 0) {
			Controller.SaveGame.PreferencesData.GreatStreakHintCounter = 5;
			InventoryItem item = Belvaren.Instance.Inventory.Get(itemID);
			DisplayHintWithStoreOption(dialogName, item);
		} else {
			Controller.SaveGame.PreferencesData.GreatStreakHintCounter--;
		}
	}

	private void CheckForGameOverHint() {
		Game game = Controller.Game;
		
		// Resetting the loss streak to 0 means this hint waits until the streak climbs above 2
		// again.
		if (game is SeasonGame && game.PeriodsFinished == 0 && SeasonGame.LossStreakWithDefaultItems > 2) {
			SeasonGame.LossStreakWithDefaultItems = 0;
			InventoryItem item = Belvaren.Instance.Inventory.Get(StickHotShot);
			DisplayHintWithStoreOption("tutorial_loss_streak", item);
		}
	}

	private void DisplayHintWithStoreOption(string dialogName, InventoryItem item) {
		// A null item gets no store item and is skipped by the null check below.
		StoreItem storeItem = item != null ? item.GetStoreItem(Belvaren.Instance, Controller.SaveGame, Controller.Game) : null;

		if (item == null) {
			Debug.Log ("Not showing hint " + dialogName + " because the item was null, or because " + item + " is not available in the store.");
			return;
		}

		// Set before queueing so Continue stays blocked while the message waits its turn in the
		// queue.
		showingHint = true;

		ActionRunner.AddAction (new RunnableAction.DoAction (delegate {
			MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage(dialogName), delegate(MessageQueue.MessageResult result) {
				if (result.Result == Dialog.Result.Yes) {
					// On Yes, an owned item opens its slot's picker with that item selected; an
					// unowned one opens the store at its store item. Any result clears
					// showingHint.
					if (Controller.SaveGame.Inventory[item.ID] != 0) {
						int powerupItem = (item is Stick)? StickPowerupIndex: PuckPowerupIndex;
						ShowPowerupPicker(PowerupItems[powerupItem], item);
					} else {
						Hud.ActiveHud.OpenStore(storeItem, dialogName);
					}
				}

				showingHint = false;
			});
		}));
	}

	private void HintHidden(Notification note) {
		showingHint = false;
	}

	public void PickStick() {
		ShowPowerupPicker(PowerupItems[StickPowerupIndex], NextPlayer.Stick);
	}

	public void PickPuck() {
		ShowPowerupPicker(PowerupItems[PuckPowerupIndex], NextPlayer.Puck);
	}

	private void HideHint() {
		NotificationCenter.DefaultCenter.PostNotification("PeriodEndHideHint", this);
	}

	private void CheckInventory() {
		// The stick is checked first and the puck only when the stick is still usable, so one call
		// queues at most one out-of-item message.
		if (CheckInventory(NextPlayer.Stick)) {
			CheckInventory(NextPlayer.Puck);
		}
	}

	private bool CheckInventory(InventoryItem item) {
		InventoryManager inventory = Controller.SaveGame.Inventory;
		// Unlimited-use items never count as run out.
		if (!item.UnlimitedUse && inventory[item.ID] == 0) {
			string title;
			if (item is Stick) {
				title = "Out of Sticks";
			} else {
				title = "Out of Pucks";
			}

			// After OK the picker opens with the empty item still selected, then the next player
			// falls back to the default item and the slot shows its Select button.
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("You've run out of " + item.Name + "!", title, "OK", null, "outofitem"), delegate(MessageQueue.MessageResult r) {
				if (item is Stick) {
					PickStick();
					NextPlayer.Stick = Stick.DefaultStick;
					ConfigureButton(StickPowerupIndex, Stick.DefaultStick, Stick.DefaultStick);
				} else {
					PickPuck();
					NextPlayer.Puck = Puck.DefaultPuck;
					ConfigureButton(PuckPowerupIndex, Puck.DefaultPuck, Puck.DefaultPuck);
				}
			});

			return false;
		} else {
			return true;
		}
	}

	private void ShowPowerupPicker(PowerupUI ui, InventoryItem selectedItem) {
		// Raises the overlay above the period screen before the picker is created.
		ReorderOverlay(true);

		// Only one picker exists at a time; opening another destroys the current one.
		if (showingDialog != null) {
			Destroy(showingDialog);
		}

		showingDialog = Instantiate(ui.PickerPrefab) as GameObject;
		PowerupScreenPickerScreen pickerScreen = showingDialog.GetComponent<PowerupScreenPickerScreen>();
		pickerScreen.Controller = Controller;
		pickerScreen.ParentScreen = this;
		pickerScreen.SelectItem(selectedItem);
		showingDialog.transform.SetParent(transform);
	}

	public void PickItem(InventoryItem item) {
		// A count of 0 means no usage warning has been accepted yet.
		CheckUsageAndPickItem(item, 0);

		Stick stickChoice = item as Stick;
		// These notifications are posted right away, before any usage warning for the item is
		// answered.
		if (stickChoice != null && stickChoice != Stick.DefaultStick) {
			NotificationCenter.DefaultCenter.PostNotification("PeriodEndChoseStick", this);
		}
		
		Puck puckChoice = item as Puck;
		if (puckChoice != null && puckChoice != Puck.DefaultPuck) {
			NotificationCenter.DefaultCenter.PostNotification("PeriodEndChosePuck", this);
		}
	}

	private void CheckUsageAndPickItem(Item item, int messagesPassed) {
		string reason = CheckUsage(item, messagesPassed);
		// Each Yes reruns the check with one more warning skipped; e.g. two perks with warnings:
		// count 0 returns the first, Yes gives count 1 which returns the second, Yes gives count 2
		// which returns null and assigns the item. Cancel leaves the selection unchanged.
		if (reason != null) {
			MessageQueue.GameMessages.QueueMessage(new DialogMessage(reason, "Are you sure?", "Use", "Cancel"), delegate(MessageQueue.MessageResult r) {
				if (r.Result == Dialog.Result.Yes) {
					CheckUsageAndPickItem(item, messagesPassed + 1);
				}
			});
		} else {
			Stick s = item as Stick;
			if (s != null) {
				ConfigureButton(StickPowerupIndex, s, Stick.DefaultStick);
				NextPlayer.Stick = s;
			}
			Puck p = item as Puck;
			if (p != null) {
				ConfigureButton(PuckPowerupIndex, p, Puck.DefaultPuck);
				NextPlayer.Puck = p;
			}
		}
	}

	private string CheckUsage(Item item, int messagesPassed) {
		Perk[] perks = null;
		if (item is Stick) {
			perks = ((Stick) item).Perks;
		} 
		
		if (item is Puck) {
			perks = ((Puck) item).Perks;
		}

		// Check the "if used" message of every perk. If any give us a valid message, return it according to how many messages we've passed so far, or null if we should use that message.
		// If we've passed more messages than the number of "if used" messages for each perk, then we want to return null, signifying a valid item to use.
		foreach (Perk perk in perks) {
			// A perk returns null when it has no warning about using this item.
			string reason = perk.CheckUsage(item, (TargetSmashGame) Controller.Game);
			
			if (reason != null) {
				if (messagesPassed == 0) {
					return reason;
				} else {
					messagesPassed --;
				}
			}
		}

		return null;
	}

	public void ClosePickItem(GameObject dialog) {
		// Lowers the overlay back behind the period screen.
		ReorderOverlay(false);

		// The reference is cleared only when the tracked picker is the one closing.
		if (showingDialog == dialog) {
			showingDialog = null;
		}
		
		Destroy(dialog);

		// Rechecks inventory after every close, so a selection with none left triggers the
		// out-of-item message again.
		CheckInventory();
	}

	private void ReorderOverlay(bool inFrontOfPeriodScreen) {
		int initial, final;

		if (inFrontOfPeriodScreen) {
			initial = InitialOverlayOrder;
			final = FinalOverlayOrder;
		} else {
			initial = FinalOverlayOrder;
			final = InitialOverlayOrder;
		}

		// The overlay is expected at the initial order; a mismatch only logs a warning, and the
		// shift by final minus current still lands the overlay on final.
		int current = Controller.OverlayInstance.GetComponent<Renderer>().sortingOrder;
		if (current != initial) {
			Debug.LogWarning ("PeriodOneTwoOverScreen needs to adjust the overlay's layer so that it covers it, but the layer wasn't what it expected (" + current + " vs. " + initial + "). This might break something.");
		}

		Controller.OverlayInstance.AdjustSortingOrderRecursively(final - current);
	}

	private void ConfigureButton(int i, InventoryItem item, InventoryItem defaultItem) {
		// A reference match to the default shows Select, any other item shows Reselect; the icon
		// always shows the given item.
		bool isDefault = item == defaultItem;
		PowerupItems[i].ReselectButton.SetActive(! isDefault);
		PowerupItems[i].SelectButton.SetActive(isDefault);

		PowerupItems[i].SelectedIcon.sprite = item.Icon;
	}

	public override void RestoreDialogAfterStoreClose() {
		// Reopens the dialog through its animator after the store closes, setting Open and firing
		// Skip.
		Animator.SetBool("Open", true);
		Animator.SetTrigger("Skip");
	}

	public override void Continue ()
	{
		// Continue does nothing while a hint is showing; the hint observer is removed only when
		// continuing goes through.
		if (! showingHint) {
			base.Continue ();
			NotificationCenter.DefaultCenter.RemoveObserver(this, "PeriodEndHintHidden");
		}
	}

	public override void NavigateBack ()
	{
		// Back asks the hint to hide but does not clear showingHint itself; that happens only
		// through HintHidden or the hint message callback.
		if (showingHint) {
			HideHint();
		} 

		if (showingDialog) {
			ClosePickItem(showingDialog);
		} else {
			base.NavigateBack ();
		}
	}
}
