using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class TutorialGameSceneAdditions : GameSceneAdditions {
	/// <summary>
	/// The tutorial scene has loaded.
	/// </summary>
	public const string TutorialGameSceneLoadedNotification = "TutorialGameSceneAdditionsLoaded";
	
	public Animator OopsAnimator;
	
	#region AbstractGameSceneAdditions implementation
	protected override string NotificationName {
		get {
			return TutorialGameSceneLoadedNotification;
		}
	}
	#endregion

	/// <summary>
	/// Gets or sets the score board original position.
	/// </summary>
	/// <value>
	/// The score board original position.
	/// </value>
	public Vector3 ScoreBoardOriginalPosition {
		get; private set;
	}
	
	/// <summary>
	/// Initialize the object
	/// </summary>
	protected override void Awake () {
		base.Awake();
		NotificationCenter.DefaultCenter.AddObserver(StartTutorials, "GameSceneCameraIntroFinished", Controller);
		NotificationCenter.DefaultCenter.AddObserver(EndTutorials, "GameEventPracticeComplete", Controller.Events);
		// Deferred with a delay of 0 so LoadingFinished runs after Awake, not inside it.
		ThreadingUtil.Instance.RunLater(delegate() {
			LoadingFinished();
		}, 0);
	}
	
	/// <summary>
	/// Init the scene
	/// </summary>
	protected virtual void Start () {
		// The streak display is hidden for the tutorial.
		Controller.GetAdditions<TargetSmashGameSceneAdditions>().StreakInfo.gameObject.SetActive(false);
	}

	#region Progression Logic
	
	/// <summary>
	/// Runs when loading of this scene is finished.
	/// </summary>
	private void LoadingFinished() {
		Controller.EndPregamePhase();
		Controller.Events.PostNotification("GameEventPeriodStartingSoon", null);
		Controller.Events.PostNotification("IntermissionStateChanged", new Dictionary<string, object>() {
			{"IntermissionState", HudHider.IntermissionState.DuringGameplay}
		});
		TargetSmashGameSceneAdditions additions = Controller.GetAdditions<TargetSmashGameSceneAdditions>();
		if (additions.ScoreBoardTransform != null) {
			ScoreBoardOriginalPosition = additions.ScoreBoardTransform.position;
			// Moves the scoreboard up by its own height; the original position is kept so it can
			// be brought back later.
			additions.ScoreBoardTransform.Translate(Vector3.up * additions.ScoreBoardTransform.gameObject.GetComponent<Rebar.Ui.SizeBehavior>().Size.y);
		}
	}

	#endregion

	/// <summary>
	/// Called when this instance is destroyed.
	/// </summary>
	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// Starts the tutorials.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	void StartTutorials(Notification note) {
		MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_coachintro"), delegate(MessageQueue.MessageResult result) {
			// call this here (repeatedly!) because some things are initialized AFTER the camera intro is finished and we need to reset
			Controller.Game.PrepareForNextPeriod();
			Controller.Game.StartPeriod();
			ShowNextModule();
			MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Game;
		});
	}
	
	/// <summary>
	/// Ends the tutorials.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	void EndTutorials(Notification note) {
		if (currentModule != null) {
			// The module still open when practice completes is logged with its oops count, then
			// hidden.
			AnalyticsEvents.TelratraTutorialStepCompleted(currentModule.name, currentModule.OopsCount);
			currentModule.SetHidden(true);
		}
		MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_payout", delegate(GameObject tutorialPayoutDialog) {
			TutorialPayoutDialog tutorialPrize = tutorialPayoutDialog.GetComponent<TutorialPayoutDialog>();
			// The dialog shows the standard "TutorialCompleted" payout as basic and premium
			// amounts.
			CurrencyManager.Payout payout = Controller.SaveGame.Currency.GetStandardPayout("TutorialCompleted");
			tutorialPrize.BasicPayout.Text = payout.Basic.ToString();
			tutorialPrize.PremiumPayout.Text = payout.Premium.ToString();
		}, false), EndTutorialsDialogResult);
	}
	
	/// <summary>
	/// Return to the ladder after the user dismisses the payout dialog.
	/// </summary>
	/// <param name='result'>
	/// Result.
	/// </param>
	public void EndTutorialsDialogResult(MessageQueue.MessageResult result) {
		// Saved before the scene load so the saved data is written before the ladder scene opens.
		TelratraSaveManager.Instance.SaveData(false, false);
		UnityEngine.SceneManagement.SceneManager.LoadScene("LadderScene");
	}
}
