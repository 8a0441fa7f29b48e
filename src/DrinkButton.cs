/*
 * Enables the energy-drink button only while the player owns at least one drink and stamina is
 * below maximum, rechecking every frame. On click it tries to consume a drink, and if that fails
 * it queues a dialog explaining which condition blocked it.
 */
using Rebar.Ui;
using UnityEngine;

/// Behavior script attached to the drink display
public class DrinkButton : MonoBehaviour {
    /// The store controller for this scene
    public StoreController Controller;

    private NinePointButton button;

    void Start() {
        button = GetComponent<NinePointButton>();
    }

    void Update() {
        // Turn us off if we can't do anything
        GameData gameData = Controller.SaveGame.GameData;
        bool disabled = Controller.SaveGame.Inventory[StaminaItem.EnergyDrinkID] == 0
            || gameData.Stamina.Stamina == gameData.Stamina.MaxStamina;
        // Assigns only when the state changes, so the Disabled setter runs once per transition
        // instead of every frame.
        if (button.Disabled != disabled) {
            button.Disabled = disabled;
        }
    }

    void OnClick() {
        if (!StaminaItem.EnergyDrink.Consume(Controller.SaveGame)) {
            // A failed consume with stamina below maximum is treated as having no drinks.
            if (Controller.SaveGame.GameData.Stamina.Stamina
                    < Controller.SaveGame.GameData.Stamina.MaxStamina) {
                MessageQueue.GameMessages.QueueMessage(
                        new DialogMessage("You don't have any energy drinks.",
                            "No Energy Drinks", "OK"));
            } else {
                MessageQueue.GameMessages.QueueMessage(
                        new DialogMessage("You already have full stamina.",
                            "Stamina Full", "OK"));
            }
        }
    }
}
