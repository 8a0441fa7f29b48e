using System.Collections.Generic;
using UnityEngine;
using Rebar.Ui;

/// <summary>
/// A full-screen dialog of the game scene shown through its dialog queue. The first Show sets the
/// dialog up and plays its opening and its animations (ending at a break point); a later Show, after
/// the store covered the scene, restores it. Continue skips running animations, and otherwise closes
/// the dialog and tells the queue.
/// </summary>
public abstract class GameSceneDialogScreen : GameSceneDialog, IQueueableMessage
{
	protected const string CommaFormattedNumber = "{0:N0}";

	private bool shown;
	private bool dismissed;

	public abstract string DialogID { get; }

	public virtual bool DarkenGameSceneWhileShowing { get { return true; } }

	public Animator Animator { get { return GetComponent<Animator>(); } }

	protected ActionRunner ActionRunner { get { return this.GetActionRunner(); } }

	string IQueueableMessage.ID { get { return DialogID; } }

	public IQueueableMessageDisplayer Queue { get; set; }

	bool IQueueableMessage.UsesNewUI { get { return false; } }

	void IQueueableMessage.Show()
	{
		gameObject.SetActive(true);
		if (!shown)
		{
			shown = true;
			SetupDialog();
			AddDialogAnimations();
		}
		else
		{
			RestoreDialogAfterStoreClose();
		}
	}

	void IQueueableMessage.Hide()
	{
		if (this && !dismissed) gameObject.SetActive(false);
	}

	protected virtual void SetupDialog()
	{
		if (Controller == null) SetController(FindObjectOfType<GameSceneController>());
		if (Animator) Animator.SetBool("Open", true);
	}

	protected virtual void AddDialogAnimations()
	{
		ActionRunner.AddBreakPoint();
	}

	public virtual void RestoreDialogAfterStoreClose()
	{
		if (Animator)
		{
			Animator.SetBool("Open", true);
			Animator.SetTrigger("Skip");
		}
	}

	public virtual void Continue()
	{
		if (dismissed) return;
		if (ActionRunner.Count > 0 && ActionRunner.Finishable)
		{
			ActionRunner.FinishToNextBreakPoint();
			return;
		}

		dismissed = true;
		if (Animator) Animator.SetBool("Open", false);
		if (Queue != null)
		{
			Queue.MessageDismissed(this, Dialog.Result.Yes, UserInfo as Dictionary<string, object>);
		}
		Destroy(gameObject);
	}

	public virtual void NavigateBack()
	{
		Continue();
	}
}
