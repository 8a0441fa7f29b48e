using System;
using System.Collections;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// Spends one stamina point, or offers a refill, then reports through the callback whether play may
/// go on.
/// </summary>
public class StaminaSpender {
    public static void SpendStamina(SaveGame saveGame, string source, Action<bool> callback) {
        new StaminaSpender(saveGame, source, callback).Spend();
    }

    public SaveGame SaveGame { get; private set; }
    public string Source { get; private set; }
    public Action<bool> Callback { get; private set; }

    public StaminaSpender(SaveGame saveGame, string source,
            Action<bool> callback) {
        SaveGame = saveGame;
        Source = source;
        Callback = callback;
    }
    
    public void Spend() {
        EphemeralInventoryItem activeEnergy = Belvaren.Instance.EphemeralInventory
                .Get(EphemeralInventoryType.ActiveEnergy);
        // An active energy boost lets play go on without using any stamina.
        if (activeEnergy != null && activeEnergy.IsActive(SaveGame)) {
            Callback(true);
            return;
        }
        
        StaminaData stamina = SaveGame.GameData.Stamina;
        if (stamina.Stamina == 0) {
            // Input is turned back on so the player can use the dialog.
            MixedUIUtil.InputEnabled = true;
            bool hasDrinks = SaveGame.Inventory[StaminaItem.EnergyDrinkID] > 0;
            if (hasDrinks) {
                MessageQueue.SystemMessages.QueueMessage(
                        new ScenePrefabDialogMessage("StaminaDialogCanRefill", null, false),
                        StaminaDialogResult);
            } else {
                MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage(
                        "StaminaDialogCannotRefill", delegate (GameObject loadedObject) {
                            NoStaminaDialog dialog = loadedObject.GetComponent<NoStaminaDialog>();
                            dialog.Initialize(SaveGame);
                        }, false),
                        StaminaDialogResult);
            }
        } else {
            // Only this branch uses stamina, and it can run only when stamina is above zero.
            stamina.Stamina--;
            Callback(true);
        }
    }

    void StaminaDialogResult(MessageQueue.MessageResult result) {
        if (result.Result == Dialog.Result.Yes) {
            // Open the store screen and continue to poll progress
            Hud.ActiveHud.AddStamina(Source);
            // Restart the wait loop. Unfortunately, we can't really know where we are in the
            // store interaction process. Opening the store is async, and opening tabs is async,
            // and given the user's willingness to do whatever they want quickly, any attempt to
            // react only to particular notifications is doomed. Instead, we just poll.
            ThreadingUtil.Instance.RunLater(RetrySpendingAfterStoreClosed(), 0f);
        } else {
            Callback(false);
        }
    }

    /// <summary>
    /// Waits first for the store to open and then for it to close, so a store that has not opened
    /// yet is not taken as already closed.
    /// </summary>
    IEnumerator RetrySpendingAfterStoreClosed() {
        while (!Hud.ActiveHud.StoreIsOpen) {
            yield return null;
        }

        while (Hud.ActiveHud.StoreIsOpen) {
            yield return null;
        }

        // Tries again from the start, which may show the dialog again if stamina is still zero.
        Spend();
    }
}
