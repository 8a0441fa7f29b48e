/*
 * Hides UseButtonFinger on start, then turns off every object in DisableItems the first time the
 * powerup screen's scroller changes page. PowerupScreen must be assigned before Start runs.
 */
using UnityEngine;

public class TutorialUseItem : MonoBehaviour {
	public GameObject[] DisableItems;

	public GameObject UseButtonFinger;

	public PowerupScreenPickerScreen PowerupScreen { get; set; }

	void Start () {
		PowerupScreen.Scroller.CurrentPageChange += new System.EventHandler<CurrentPageChangeEventArgs>(HandleCurrentPageChange);

		UseButtonFinger.SetActive(false);
	}

	void HandleCurrentPageChange (object sender, CurrentPageChangeEventArgs e)
	{
		// A new delegate over the same method and instance counts as equal, so this removes the
		// handler added in Start and the items are disabled only once.
		PowerupScreen.Scroller.CurrentPageChange -= new System.EventHandler<CurrentPageChangeEventArgs>(HandleCurrentPageChange);
		foreach (var item in DisableItems) {
			item.SetActive(false);
		}
	}
}
