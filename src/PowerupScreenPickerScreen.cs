using System;
using UnityEngine;
using Rebar.Ui;

/// <summary>
/// Pages through the sticks or the pucks (whichever kind was selected) for the period-over screen;
/// Use hands the item on the current page to that screen, Close leaves the choice as it was.
/// </summary>
public class PowerupScreenPickerScreen : MonoBehaviour
{
	public ScrollController Scroller;

	public GameSceneController Controller { get; set; }
	public PeriodOneTwoOverScreen ParentScreen { get; set; }

	private InventoryItem[] items = new InventoryItem[0];

	public InventoryItem CurrentItem
	{
		get { return items.Length > 0 ? items[Mathf.Clamp(Scroller.CurrentPageIndexX, 0, items.Length - 1)] : null; }
	}

	public void SelectItem(InventoryItem item)
	{
		var inventory = Belvaren.Instance.Inventory;
		items = item is Stick ? (InventoryItem[])inventory.GetItems<Stick>() : inventory.GetItems<Puck>();
		Scroller.PageCountX = items.Length;
		Scroller.SetTargetPageX(Mathf.Max(0, Array.IndexOf(items, item)), true);
	}

	/// <summary>The Use button.</summary>
	public void Use()
	{
		if (CurrentItem != null) ParentScreen.PickItem(CurrentItem);
		Close();
	}

	/// <summary>The Close button.</summary>
	public void Close()
	{
		ParentScreen.ClosePickItem(gameObject);
	}
}
