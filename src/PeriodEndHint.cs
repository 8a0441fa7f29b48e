/*
 * Guides the choice of stick and puck powerups at the end of a period, with an arrow for each.
 * ChoseStick and ChosePuck run from notifications. Each handler hides its own arrow and switches
 * the text to the other choice, or, once the other arrow is already gone, saves the powerup
 * tutorial as seen, logs the analytics step and hides the hint. Start registers the observers.
 * HideHint removes every observer of this object, clears Controller, deactivates the object and
 * posts HintHiddenNotification. Controller must be assigned before a choice arrives.
 */
using UnityEngine;
using Rebar.Ui;

public class PeriodEndHint : MonoBehaviour 
{
	/// <summary>
	/// Assigned from outside and used only to reach SaveGame; HideHint sets it back to null.
	/// </summary>
	public GameSceneController Controller { get; set; }

	/// <summary>
	/// Notification names shared with whatever posts the choices or listens for the hint closing.
	/// </summary>
	public const string HideHintNotification = "PeriodEndHideHint";
	public const string ChoseStickNotification = "PeriodEndChoseStick";
	public const string ChosePuckNotification = "PeriodEndChosePuck";
	public const string HintHiddenNotification = "PeriodEndHintHidden";

	public TextBox Content;
	public string UseBoth;
	public string UsePuck;
	public string UseStick;
	public GameObject StickArrow;
	public GameObject PuckArrow;

	void Start()
	{
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(HideHint, HideHintNotification);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(ChoseStick, ChoseStickNotification);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(ChosePuck, ChosePuckNotification);
	}

	/// <summary>
	/// The optional parameter lets these handlers serve as notification observers and also be
	/// called directly.
	/// </summary>
	public void ChoseStick(Rebar.Util.Notification note = null)
	{
		// The arrows' active states record which choices are already made; a hidden puck arrow
		// means this choice completes both.
		if(!PuckArrow.activeSelf)
		{
			Controller.SaveGame.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);
			AnalyticsEvents.TelratraTutorialStepCompleted("ShopTutorialUsePowerup", 0);
			HideHint();
		}
		else
		{
			Content.Text = UsePuck;
			StickArrow.SetActive(false);
		}
	}

	public void ChosePuck(Rebar.Util.Notification note = null)
	{
		if(!StickArrow.activeSelf)
		{
			Controller.SaveGame.Prefs.SetHasSeenTutorial("UsePowerupsTutorialDialog", true);
			AnalyticsEvents.TelratraTutorialStepCompleted("ShopTutorialUsePowerup", 0);
			HideHint();
		}
		else
		{
			// Only the puck-first path saves the UsePuckTutorialDialog flag; the matching
			// stick-first branch above saves nothing.
			Controller.SaveGame.Prefs.SetHasSeenTutorial("UsePuckTutorialDialog", true);
			Content.Text = UseStick;
			PuckArrow.SetActive(false);
		}
	}

	void HideHint(Rebar.Util.Notification note = null)
	{
		// Observers are removed before the object is deactivated and the closing notification is
		// posted, so later choice notifications no longer reach this hint.
		Controller = null;
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
		gameObject.SetActive(false);
        Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(HintHiddenNotification, this);
	}
}
