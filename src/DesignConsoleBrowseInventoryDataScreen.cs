/*
 * Lists every InventoryItem in Belvaren's catalogue as a button showing its id, its name and the
 * save's current count, and opens an adjustment screen for the chosen item. The item id rides
 * along as the button context and is cast back to int in the click handler. The nested screen
 * edits the item's earned and spent totals in the save's InventoryData through sliders.
 */
using Rebar.Util;
using UnityEngine;

public class DesignConsoleBrowseInventoryDataScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;

    public DesignConsoleBrowseInventoryDataScreen(SaveGame saveGame) : base("Inventory Data")
    {
        this.SaveGame = saveGame;

        InventoryManager manager = saveGame.Inventory;

        Belvaren belvaren = Belvaren.Instance;
        foreach (InventoryItem item in belvaren.Inventory.GetItems(typeof(InventoryItem)))
        {
            // The count in the label is read once, so it does not change after an adjustment until
            // the list is rebuilt.
            AddButton(item.ID + ": " + item.Name + " = " + manager[item.ID], GotoAdjustInventoryScreen, item.ID);
        }
    }

    private void GotoAdjustInventoryScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        AdjustInventoryQuantityScreen screen = new AdjustInventoryQuantityScreen(this.SaveGame, (int) parameters.Context);
        parameters.Displayer.PushScreen(screen);
    }

    /// <summary>
    /// Inner class used to adapt the inventory's data.
    /// </summary>
    private class AdjustInventoryQuantityScreen : DesignConsoleScreen
    {
        public AdjustInventoryQuantityScreen(SaveGame saveGame, int itemID) : base(GetTitle(itemID))
        {
            InventoryData data = saveGame.GameData.Inventory;

            // The range spans 50 either side of the current total, clamped at 0 and reaching at
            // least 100: earned 30 gives 0..100, and earned 200 gives 150..250.
            AddIntSlider("Quantity Earned", 
                Mathf.Max(0, data.GetEarned(itemID) - 50), 
                Mathf.Max(data.GetEarned(itemID) + 50, 100), 
                data.GetEarned(itemID), 
                delegate(float f) { data.SetEarned(itemID, (int)f); });

            AddIntSlider("Quantity Spent",
                Mathf.Max(0, data.GetSpent(itemID) - 50),
                Mathf.Max(data.GetSpent(itemID) + 50, 100),
                data.GetSpent(itemID),
                delegate(float f) { data.SetSpent(itemID, (int)f); });
        }

        /// <summary>
        /// Static because it runs inside the base constructor call; an id missing from the
        /// catalogue gets the title Unknown item.
        /// </summary>
        private static string GetTitle(int itemID)
        {
            Belvaren belvaren = Belvaren.Instance;
            string itemName = "Unknown item";
            InventoryItem item = belvaren.Inventory.Get(itemID);
            if (item != null)
            {
                itemName = item.Name;
            }
            return "Adjust Inventory: " + itemID + ": " + itemName;
        }
    }

}
