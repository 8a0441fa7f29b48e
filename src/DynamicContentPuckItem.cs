/*
 * Shows a puck's icon and refreshes it when that puck posts ItemIconLoaded.
 */
using UnityEngine;
using Rebar.Util;

public class DynamicContentPuckItem : DynamicContentItem
{
	private Puck puck;
	public SpriteRenderer Icon;

	public override void SetItem(object item)
	{
		if (item is Puck)
		{
			SetItem(item as Puck);
		}
	}

	public void SetItem(Puck item)
	{
		puck = item;
		// Drops any observer left from a previous puck, so a reused cell does not react to its old
		// item's icon.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		Icon.sprite = item.Icon;
		NotificationCenter.DefaultCenter.AddObserver(IconsLoaded, "ItemIconLoaded", item);
		item.LoadIcon();
	}

	private void IconsLoaded(Notification note)
	{
		Icon.sprite = puck.Icon;
	}
}
