/*
 * Shared scene flow for bonus games. After load, play starts either behind a "Ready?" dialog or
 * through ThreadingUtil.RunLater. At game end it queues the single-prize dialog and awards any
 * prize. When the end dialogs finish, it either loads a fresh game of the same kind or returns to
 * the ladder scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public abstract class BonusGameSceneAdditions : GameSceneAdditions
{
	public const string DisplayGetReadyDialogKey = "DisplayGetReadyDialog";

	public BonusGame BonusGame { get { return (BonusGame)Controller.Game; } }

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		// The flag is read from a nested GameSceneUserInfo dictionary. If that dictionary or the
		// key is missing, no dialog is shown.
		var sceneUserInfo = userInfo.Get<Dictionary<string, object>>("GameSceneUserInfo", null);
		if (sceneUserInfo != null && sceneUserInfo.Get(DisplayGetReadyDialogKey, false)) {
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("Ready?", "Starting Game", "Yes!"),
			                                       delegate {
					StartGameAfterIntroDialog();
				});
		} else {
			// With no dialog, the start is passed to RunLater instead of running inline within
			// LoadScene.
			ThreadingUtil.Instance.RunLater(delegate {
					StartGameAfterIntroDialog();
				});
		}
	}

	protected virtual void StartGameAfterIntroDialog()
	{
		// The order is: announce the gameplay intermission state, end the pregame phase, then post
		// the period-starting event.
		NotificationCenter.DefaultCenter.PostNotification("IntermissionStateChanged", Controller.Events, new Dictionary<string, object>{ { "IntermissionState", HudHider.IntermissionState.DuringGameplay } });
		Controller.EndPregamePhase();
		Controller.Events.PostNotification("GameEventPeriodStartingSoon", null);
	}

	public override void DisplayGameEndScreen(Dictionary<string, object> userInfo)
	{
		Controller.QueueDeferred("BonusGameEndSinglePrize", delegate(GameObject go)
			{
				var dialog = go.GetComponent<BonusGameEndSinglePrizeDialog>();
				// ReplayCost must be set before ConfigureForPrize, because the dialog's retry path
				// reads it.
				dialog.ReplayCost = (SecureValue)BonusGame.RetryCost;
				var prize = BonusGame.Prize;
				dialog.SetController(Controller);
				dialog.ConfigureForPrize(BonusGame.Prize);
				// The prize is awarded only on a win, and only after the dialog has been
				// configured with it.
				if (prize != null) {
					prize.Award(SaveGame);
				}
			});
	}

	private void CheckAndQueueCoachMessage()
	{	
		// The tutorial flag makes this a one-time message. It is marked as seen before the message
		// is queued.
		if (SaveGame.Prefs.GetHasSeenTutorial("PostBonusGameDialog")) {
			return;
		}

		SaveGame.Prefs.SetHasSeenTutorial("PostBonusGameDialog", true);

		if (BonusGame.Won) {
			SceneLoadHelper.RunOnLoad("LadderSceneLoaded",
			                                 delegate (Notification note) {
					MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage("bonusgame_win"));
				});
		} else {
			SceneLoadHelper.RunOnLoad("LadderSceneLoaded",
			                                 delegate (Notification note) {
					MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage("bonusgame_lose"));
				});
		}
	}

	public override void DialogsFinishedAfterGame()
	{
		// The flag is still false, so a new game of the same kind is built and loaded with the
		// get-ready dialog requested. Team logo 0 is used as the player's logo and team logo 1 as
		// the opponent's.
		if (!Controller.SaveGame.GameData.Season.FinishedBonusGame) {
			var newGame = BonusGame.NewInstance(((BonusGame)Controller.Game).BonusGameKind, SaveGame);
			var userInfo = new Dictionary<string, object>();
			userInfo["GameInstance"] = newGame;
			userInfo["PlayerLogo"] = Controller.GetTeamLogo(0);
			userInfo["OpponentLogo"] = Controller.GetTeamLogo(1);
			userInfo[DisplayGetReadyDialogKey] = true;

			SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", SaveGame, userInfo);
		} else {
			// The ladder load hook and the coach message are both registered before LoadScene is
			// called.
			SceneLoadHelper.RunOnLoad("LadderSceneLoaded", SaveGame);
			CheckAndQueueCoachMessage();

			UnityEngine.SceneManagement.SceneManager.LoadScene("LadderScene");
		}
	}
}
