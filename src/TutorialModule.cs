using UnityEngine;
using Rebar.Util;

/// <summary>
/// Base type for a module of the tutorial.
/// </summary>
public abstract class TutorialModule : MonoBehaviour {
	
	/// <summary>
	/// Notification that the player has succeeded in completing the desired task of the you're ready screen.
	/// </summary>
	public const string TutorialShotNotification = "TutorialShot";

	/// <summary>
	/// The additions to control this module.
	/// </summary>
	protected TutorialGameSceneAdditions TutorialAdditions;

	/// <summary>
	/// Game scene additions.
	/// </summary>
	private GameSceneAdditions gameAdditions;

	/// <summary>
	/// The game scene controller.
	/// </summary>
	protected GameSceneController Controller;

	/// <summary>
	/// Whether we hit the target or not.
	/// </summary>
	protected bool hitTarget;

	/// <summary>
	/// Whether we made the goal or not.
	/// </summary>
	protected bool madeGoal;
	
	/// <summary>
	/// The animated objects that we show.
	/// </summary>
	public GameObject[] AnimatedObjects;
	
	/// Action runner for animating the dialogs
	protected Rebar.Ui.ActionRunner actionRunner;
	
	/// <summary>
	/// Shots the completed.
	/// </summary>
	/// <param name='shotType'>
	/// Shot type.
	/// </param>
	/// <param name='streak'>
	/// Streak.
	/// </param>
	/// <param name='hitTarget'>
	/// If set to <c>true</c> hit target.
	/// </param>
	/// <param name='goalMade'>
	/// If set to <c>true</c> goal made.
	/// </param>
	protected abstract void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade);

	/// <summary>
	/// Gets or sets the game additions.
	/// </summary>
	/// <value>
	/// The game additions.
	/// </value>
	public GameSceneAdditions GameAdditions {
		get {
			return gameAdditions;
		} set {
			gameAdditions = value;
			// Controller is read from the new additions on every set, so assigning null throws
			// here before anything else changes.
			Controller = gameAdditions.Controller;
			// TutorialAdditions stays null for non-tutorial scenes; ShowOops checks for that
			// before triggering the oops animation.
			if (gameAdditions is TutorialGameSceneAdditions) {
				TutorialAdditions = (TutorialGameSceneAdditions)gameAdditions;
			}
		}
	}

	/// <summary>
	/// Gets the number of times the player has failed this module.
	/// </summary>
	/// <value>
	/// The oops count.
	/// </value>
	public int OopsCount {
		get; private set;
	}

	/// <summary>
	/// Init the instance.
	/// </summary>
	protected virtual void Awake () {
		// Reuse an ActionRunner already on the object so a second runner is never added.
		actionRunner = gameObject.GetComponent<Rebar.Ui.ActionRunner>();
		if (actionRunner == null) {
			actionRunner = gameObject.AddComponent<Rebar.Ui.ActionRunner>();
		}
		// Parallel running lets every animated object scale or shake at the same time instead of
		// one after another.
		actionRunner.RunInParallel = true;
	}
	
	/// <summary>
	/// Called when the instance is enabled.
	/// </summary>
	private void OnEnable() {
		AnimateDialogsIn();
	}
	
	/// <summary>
	/// Animates the dialogs in.
	/// </summary>
	public void AnimateDialogsIn() {
		foreach (GameObject go in AnimatedObjects) {
			Vector2 scale = go.transform.localScale;
			// Pops from 10% to 120% of the current scale and settles back to it over 0.3 seconds,
			// e.g. a scale of 1 goes 0.1, 1.2, then 1.
			actionRunner.AddAction(new Rebar.Ui.ScaleAction(go.transform, 0.3f, scale * 0.1f, scale * 1.2f, scale), false);
		}
	}
	
	/// <summary>
	/// Show the module.
	/// </summary>
	public void ShowModule() {
		ModuleWillAppear();
		gameObject.SetActive(true);
		// The observers are added on each show and removed only by SetHidden(true), so showing
		// twice without hiding first would register them twice.
		NotificationCenter.DefaultCenter.AddObserver(ShotCompleted, "GameEventReset", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(GoalScored, "GameEventGoalScored", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(TargetHit, "GameEventTargetHit", Controller.Events);
		ModuleDidAppear();
	}
	
	/// <summary>
	/// Implement for the standard shot completed animation.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void ShotCompleted(Notification note) {
		// Streak stays 0 unless the game is a TargetSmashGame.
		int streak = 0;
		Game game = Controller.Game;
		if (game is TargetSmashGame) {
			streak = ((TargetSmashGame)game).CurrentStreakLength;
		}
		ShotCompleted(Controller.PlayerController.LastShotType(), streak, hitTarget, madeGoal);
		// The flags are cleared after each shot so a hit or goal never carries over to the next
		// shot.
		hitTarget = false;
		madeGoal = false;
	}
	
	/// <summary>
	/// Goals the scored.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void GoalScored(Notification note) {
		madeGoal = true;
	}
	
	/// <summary>
	/// Targets the hit.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	protected virtual void TargetHit(Notification note) {
		hitTarget = true;
	}
	
	/// <summary>
	/// Called just before the module appears. Override in child classes.
	/// </summary>
	protected virtual void ModuleWillAppear() {
	}
	
	/// <summary>
	/// Called just after the module appers. Override in child classes.
	/// </summary>
	protected virtual void ModuleDidAppear() {
	}
	
	/// <summary>
	/// Shows the oops animation.
	/// </summary>
	protected void ShowOops() {
		// OopsCount is never reset here; it counts every failure over the module's lifetime and is
		// reported when the tutorial ends.
		OopsCount++;
		if (TutorialAdditions != null) {
			TutorialAdditions.OopsAnimator.SetTrigger("oops");
		}
		foreach (GameObject go in AnimatedObjects) {
			// A damped shake: 15, -15, 10 and -10 degrees, then back to 0, in 0.32 seconds in all.
			actionRunner.AddAction(new Rebar.Ui.SequenceAction(new Rebar.Ui.IAction[] {
				new Rebar.Ui.RotationAction(go.transform, 0.05f, 15),
				new Rebar.Ui.RotationAction(go.transform, 0.1f, -15),
				new Rebar.Ui.RotationAction(go.transform, 0.08f, 10),
				new Rebar.Ui.RotationAction(go.transform, 0.06f, -10),
				new Rebar.Ui.RotationAction(go.transform, 0.03f, 0),
			}), false);
		}
	}
	
	/// <summary>
	/// Sets whether the module is hidden or not.
	/// </summary>
	/// <param name='hidden'>
	/// If set to <c>true</c> hidden.
	/// </param>
	public void SetHidden(bool hidden) {
		if (hidden) {
			// Removing every observer of this object also stops the shot, goal and target-hit
			// handlers from firing while hidden.
			NotificationCenter.DefaultCenter.RemoveObserver(this);
			gameObject.SetActive(false);
		} else {
			ShowModule();
		}
	}
	
	/// <summary>
	/// Complete this module.
	/// </summary>
	protected void Done() {
		// Hide first so this module's observers are gone before the next module adds its own.
		SetHidden(true);
		GameAdditions.ShowNextModule();
	}
}
