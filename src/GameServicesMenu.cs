/*
 * Forwards the quests, achievements and leaderboards actions to its assigned main menu controller,
 * and destroys itself on close.
 */
using UnityEngine;

public class GameServicesMenu : MonoBehaviour
{
	[HideInInspector]
	public MainMenuSceneController Controller;

	void Quests()
	{
		Controller.Quests();
	}

	void Achievements()
	{
		Controller.Achievements();
	}

	void Leaderboards()
	{
		Controller.Leaderboards();
	}

	void CloseMenu ()
	{
		Destroy(gameObject);
	}
}
