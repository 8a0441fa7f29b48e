using Rebar.Ui;
using UnityEngine;

/// <summary>
/// Keeps a text box showing how many of one inventory item the save game holds.
/// </summary>
public class InventoryCountDisplayer : MonoBehaviour
{
    public int InventoryItemID;

    /// <summary>The text box to write to; the one on this object when not set.</summary>
    public TextBox Text;

    public SaveGame SaveGame { get; set; }

    private void Update()
    {
        if (SaveGame == null) return;
        if (Text == null) Text = GetComponent<TextBox>();
        if (Text == null) return;
        string count = SaveGame.Inventory[InventoryItemID].ToString();
        if (Text.Text != count)
        {
            Text.Text = count;
        }
    }
}
