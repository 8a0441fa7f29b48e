/*
 * Shows a stick's power and its close-up and full icons, and refreshes both icons when either load
 * notification for that stick arrives.
 */
using UnityEngine;
using Rebar;
using Rebar.Ui;
using Rebar.Util;

public class DynamicContentStickItem : DynamicContentItem
{
	public TextBox PowerLabel;
	public TextBox PowerNumber;
	public SpriteRenderer FullStick;
	public SpriteRenderer CloseUp;
	public Color[] PowerColors;

	private Stick stick;

	public override void SetItem(object item)
	{
		if (item is Stick)
		{
			SetItem(item as Stick);
		}
	}

	public void SetItem(Stick item)
	{
		stick = item;
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		PowerNumber.Text = item.Power.ToString();
		// PowerColors is indexed from power 1, so power 1 uses PowerColors[0], and the array needs
		// as many entries as the highest power.
		PowerNumber.Color = PowerColors[item.Power - 1];
		PowerLabel.Color = PowerColors[item.Power - 1];
		CloseUp.sprite = item.Icon;
		FullStick.sprite = item.FullIcon;
		NotificationCenter.DefaultCenter.AddObserver(IconsLoaded, "ItemIconLoaded", item);
		NotificationCenter.DefaultCenter.AddObserver(IconsLoaded, "StickFullIconLoaded", item);
		item.LoadIcon();
		item.LoadFullIcon();
	}

	private void IconsLoaded(Notification note)
	{
		CloseUp.sprite = stick.Icon;
		FullStick.sprite = stick.FullIcon;
	}
}
