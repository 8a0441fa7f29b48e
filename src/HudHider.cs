using UnityEngine;
using Rebar.Util;

/// <summary>
/// Shows or hides the HUD it sits on as the game moves in and out of intermissions
/// ("IntermissionStateChanged"); each intermission has its own setting, gameplay always hides it (the
/// scene takes the back key, which pauses the game, only while the HUD is hidden).
/// </summary>
public class HudHider : MonoBehaviour
{
	public enum IntermissionState
	{
		BeforeGame,
		BetweenPeriods,
		AfterGame,
		DuringGameplay
	}

	public enum HideOrShow
	{
		Hide,
		Show
	}

	public GameSceneController Controller;
	public HideOrShow BeforeGame = HideOrShow.Hide;
	public HideOrShow BetweenPeriods = HideOrShow.Show;
	public HideOrShow AfterGame = HideOrShow.Show;

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(IntermissionStateChanged, "IntermissionStateChanged", Controller.Events, false);
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void IntermissionStateChanged(Notification note)
	{
		HideOrShow setting;
		switch ((IntermissionState)note.UserInfo["IntermissionState"])
		{
		case IntermissionState.BeforeGame: setting = BeforeGame; break;
		case IntermissionState.BetweenPeriods: setting = BetweenPeriods; break;
		case IntermissionState.AfterGame: setting = AfterGame; break;
		default: setting = HideOrShow.Hide; break;
		}
		gameObject.SetActive(setting == HideOrShow.Show);
	}
}
