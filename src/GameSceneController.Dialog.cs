/*
 * Drives the intermissions between play from the dialog queue. When the queue gains messages,
 * StartDialogQueue announces the intermission phase and picks the menu music. When it empties,
 * EndDialogQueue either starts the next period or finishes the game, with an optional interstitial
 * ad. GameOver records balances before saving and works out what was earned. It then queues the
 * level-up and trophy screens, posts the earnings as negative offsets, and hands end screens to
 * the additions. Trophies are gathered during play and flushed only at game over.
 */
using UnityEngine;
using System.Collections;
using System;
using Rebar.Util;
using Rebar.Sauron;
using ICSharpCode.SharpZipLib.Core;
using System.Collections.Generic;

public partial class GameSceneController : SceneController {
	// Below the game messages, so an offer queued by one of the scene's dialogs shows over it.
	MessageQueue dialogQueue = new MessageQueue(-1);
	/// <summary>
	/// User info of each trophy notification, held until GameOver queues a screen for each one and
	/// clears the list.
	/// </summary>
	List<IDictionary<string, object>> TrophiesAwarded = new List<IDictionary<string, object>>();

	/// <summary>
	/// Gates both preloading the "betweenGames" interstitial after the pregame and showing it once
	/// the game is over.
	/// </summary>
	public bool AllowInterstitialAtEndOfGame;

	public MessageQueue DialogQueue { get { return dialogQueue; } }

	/// <summary>
	/// The configure lambda runs on the loaded prefab. It parents the prefab under UiRoot, runs the
	/// caller's hook, then gives its GameSceneDialog this controller. The hook therefore runs
	/// before SetController, and the prefab must carry a GameSceneDialog.
	/// </summary>
	public void QueueDeferred(string sceneName, Action<GameObject> customConfigureCallback = null, MessageQueue.MessageCallback callback = null) {
		DialogQueue.QueueMessage(new ScenePrefabMessage(sceneName, (go) => {
			go.transform.SetParent(UiRoot);
			if (customConfigureCallback != null) customConfigureCallback(go);
			GameSceneDialog screen = go.GetComponent<GameSceneDialog>();
			screen.SetController(this);
		}), callback);
	}

	/// <summary>
	/// Sets UserInfo through the hook, so the dialog has it before SetController is called.
	/// </summary>
	public void QueueDeferred(string sceneName, IDictionary<string, object> userInfo, MessageQueue.MessageCallback callback = null) {
		// Unload unused assets created by the previous game scene dialog.
		Resources.UnloadUnusedAssets();

		QueueDeferred(sceneName, (go) => {
			GameSceneDialog screen = go.GetComponent<GameSceneDialog>();
			screen.UserInfo = userInfo;
		}, callback);
	}

	#region Dialog queue control

	/// <summary>
	/// Observer for the queue's "MessageQueueHasMessagesChanged", registered in Awake. A queue that
	/// still has messages starts an intermission, and an empty one ends it.
	/// </summary>
	void StartingOrStoppingMessages(Notification note) {
		if (DialogQueue.HasQueuedMessages) {
			StartDialogQueue();
		} else {
			EndDialogQueue();
		}
	}

	/// <summary>
	/// Unwraps a ScenePrefabMessage to the dialog it loaded. Only a GameSceneDialogScreen with
	/// DarkenGameSceneWhileShowing off hides the overlay; every other message shows it.
	/// </summary>
	void DidDisplayMessage(Notification note) {
		var message = (IQueueableMessage) note.UserInfo ["message"];
		if (message is ScenePrefabMessage) message = ((ScenePrefabMessage) message).LoadedMessage;

		if (message is GameSceneDialogScreen && !((GameSceneDialogScreen) message).DarkenGameSceneWhileShowing)
		{
			HideOverlay();
		}
		else
		{
			ShowOverlay();
		}
	}

	void StartDialogQueue() {
		HudHider.IntermissionState state;

		// PeriodsFinished is tested before GameOver, so with no period finished the state is
		// BeforeGame whatever GameOver says.
		if (Game.PeriodsFinished == 0)
		{
			state = HudHider.IntermissionState.BeforeGame;
		}
		else if (Game.GameOver)
		{
			state = HudHider.IntermissionState.AfterGame;
		}
		else
		{
			state = HudHider.IntermissionState.BetweenPeriods;
		}

		NotificationCenter.DefaultCenter.PostNotification("IntermissionStateChanged", Events, new Dictionary<string, object>() {
			{"IntermissionState", state}
		});

		if (Game.PeriodsFinished == 0) {
			MenuMusic.Instance.MenuSituation = MenuMusic.Situation.BeforeGame;
		} else if (Game.GameOver) {
			// Only a TargetSmashGame the player lost gets losing music; every other finished game
			// gets winning music.
			if (Game is TargetSmashGame && !((TargetSmashGame) Game).PlayerWon()) {
				MenuMusic.Instance.MenuSituation = MenuMusic.Situation.GameOverLose;
			} else {
				MenuMusic.Instance.MenuSituation = MenuMusic.Situation.GameOverWin;
			} 
		} else {
			MenuMusic.Instance.MenuSituation = MenuMusic.Situation.BetweenPeriods;
		}
	}

	/// <summary>
	/// Runs when the queue empties; the game state decides what comes next.
	/// </summary>
	void EndDialogQueue() {
		HideOverlay();

		if (!Game.GameOver) {
			if (Game.PeriodsFinished == 0) {
				// Pregame: prepares the first period and starts the camera intro; play begins once
				// that intro ends.
				Game.PrepareForNextPeriod();
				EndPregamePhase();

				if (AllowInterstitialAtEndOfGame) AdManager.Instance.EnsureInterstitialLoading("betweenGames");
			} else {
				// Between periods: returns to the main camera before preparing the period and
				// playing the countdown.
				GameCamera.SetCameraIndex(GameplayConfigurationConstants.MainCamera, true);
				Game.PrepareForNextPeriod();
				PlayCountdownAnimation();
			}

			NotificationCenter.DefaultCenter.PostNotification("IntermissionStateChanged", Events, new Dictionary<string, object>() {
				{"IntermissionState", HudHider.IntermissionState.DuringGameplay},
			});
		} else {
			if (AllowInterstitialAtEndOfGame) {
				// Creates the ad point under UiRoot on the UI layer before showing. The additions
				// hear DialogsFinishedAfterGame only from the ad's callback.
				ConcreteInterstitialAdapter.SetupAdPoint("Concrete Ad Overlay", LayerMask.NameToLayer("UI"), UiRoot);

				AdManager.Instance.ShowInterstitial("betweenGames", () => {
					DialogsFinishedAfterGame();
				}, false, GameplayConfigurationConstants.Instance.TonsOfAds);
			} else {
				DialogsFinishedAfterGame();
			}
		}

		// Reached on every path, including game over, so the music is always set back to Game
		// here.
		MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Game;
	}

	void DialogsFinishedAfterGame() {
		foreach (var addition in additions) {
			addition.DialogsFinishedAfterGame();
		}
	}

	void DisplayEndScreen(Dictionary<string, object> userInfo) {
		foreach (var addition in additions) {
			addition.DisplayGameEndScreen(userInfo);
		}
	}

	void DisplayFinalEndScreen(Dictionary<string, object> userInfo) {
		foreach (var addition in additions) {
			addition.DisplayFinalGameEndScreen(userInfo);
		}
	}

	void TrophyAwarded(Notification note) {
		TrophiesAwarded.Add(note.UserInfo);
	}

	/// <summary>
	/// Handler for "GameEventGameFinished", registered in Awake.
	/// </summary>
	void GameOver(Notification note) {
		var attributes = SaveGame.GameData.PlayerAttributes;

		// Get values BEFORE save data update.
		var oldValues = new {
			Experience = (int) attributes.Experience,
			Level = ExperienceManager.LevelForExperience((int) (attributes.Experience)),
			PremiumCurrency = SaveGame.Currency.Premium.Balance,
			BasicCurrency = SaveGame.Currency.Basic.Balance
		};

		// Updates the save data. Earnings are differences from the snapshot above; for example,
		// premium 100 before and 130 after gives 30.
		Game.SaveDataAfterFinishingGame();

		var currencyEarned = SaveGame.Currency.Premium.Balance - oldValues.PremiumCurrency;
		var moneyEarned = SaveGame.Currency.Basic.Balance - oldValues.BasicCurrency;
		var xpEarned = (int) attributes.Experience - oldValues.Experience;

		// Get values after save data update.
		var newValues = new {
			CurrentLevel = ExperienceManager.LevelForExperience((int) attributes.Experience),
		};

		var levelUpInfo = new Dictionary<string, object>();
		// Base info for the level-up screens; each screen sets CurrentLevel to the level reached.
		levelUpInfo.Add("CurrentLevel", oldValues.Level);

		// Copies the event's user info and adds ExperienceEarned. The same dictionary later goes
		// to the final end screen.
		var screenInfo = new Dictionary<string, object>(note.UserInfo);
		screenInfo.Add("ExperienceEarned", xpEarned);
		DisplayEndScreen(screenInfo);

		// Level up screens.
		for (int i = oldValues.Level; i < newValues.CurrentLevel; i++) {
			// Award stamina at the start of the level up screen.
			SaveGame.GameData.Stamina.Stamina = SaveGame.GameData.Stamina.MaxStamina;

			// Award level up reward at the start of the level up screen.
			SaveGame.Currency.AwardStandardPayout("LevelUp", new BelvarenTime(0, 0, 0, 0, 0, i + 1));
			SaveGame.Inventory.AwardInGame(SkillManager.SkillPointInventoryID, 1, 0);

			// Copied so each queued screen keeps its own CurrentLevel.
			var levelInfo = new Dictionary<string, object>(levelUpInfo);
			levelInfo["CurrentLevel"] = i + 1;
			QueueDeferred("SeasonGameLevelUpScreen", levelInfo);
		}

		// Recomputed after the level-up payouts so the offsets include them.
		currencyEarned = SaveGame.Currency.Premium.Balance - oldValues.PremiumCurrency;
		moneyEarned = SaveGame.Currency.Basic.Balance - oldValues.BasicCurrency;

		// Each offset is the negative of what was earned; for example, 30 premium earned is posted
		// as -30.
		NotificationCenter.DefaultCenter.PostNotification("PremiumCurrencyOffset", null, new Dictionary<string, object>() {
			{"PremiumCurrencyOffsetBalance", -currencyEarned}
		});

		NotificationCenter.DefaultCenter.PostNotification("BasicCurrencyOffset", null, new Dictionary<string, object>() {
			{"BasicCurrencyOffsetBalance", -moneyEarned}
		});

		NotificationCenter.DefaultCenter.PostNotification("ExperienceOffset", null, new Dictionary<string, object>() {
			{"ExperienceOffsetBalance", -xpEarned}
		});

		// Trophy screens are queued after the level-up screens.
		foreach (Dictionary<string, object> trophy in TrophiesAwarded) {
			DialogQueue.QueueMessage(TrophyScreen.MessageForTrophy(trophy, this));
		}

		// Cleared so a later game over does not queue these trophies again.
		TrophiesAwarded.Clear();

		// Called after every screen above has been queued.
		DisplayFinalEndScreen(screenInfo);
	}

	#endregion
}
