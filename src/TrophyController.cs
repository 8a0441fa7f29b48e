/*
 * Fills the trophy shelf in Start: each trophy item the player owns at least one of is assigned to
 * the next displayer in order, and the leftover displayers are hidden.
 */
using UnityEngine;

public class TrophyController : MonoBehaviour 
{
	public LockerRoomController Controller;
	public TrophyDisplayer[] Trophies;

	private void Start()
	{
		var inventory = Controller.SaveGame.Inventory;
		var trophies = Belvaren.Instance.Inventory.GetItems<Trophy> ();
		int displayerCount = 0;
        // Trophies needs at least as many displayers as there are owned trophy kinds.
        foreach (var trophy in trophies)
        {
            if (inventory [ trophy.ID ] > 0)
            {
                Trophies [ displayerCount ].gameObject.SetActive (true);
				Trophies[displayerCount].Trophy = trophy;
                displayerCount++;
            }
        }
		for (; displayerCount < Trophies.Length; displayerCount++)
		{
			Trophies [ displayerCount ].gameObject.SetActive (false);
		}
	}
}
