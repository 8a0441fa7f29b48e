using UnityEngine;

public class StaminaScreenController : MonoBehaviour {
    /// The store controller for this scene
    public StoreController Controller;

    /// The drink count displayer
    public InventoryCountDisplayer DrinkCountDisplayer;
    
    void Start() {
        // Gives the drink counter the store's save game, so it shows that save game's drink count.
        DrinkCountDisplayer.SaveGame = Controller.SaveGame;
    }
}
