/*
 * Adapts the game scene for an ice block smash round. On load it hides the goal, sets the goal
 * width and turns on one random block layout, then shows an intro dialog that either starts play
 * or returns to the main menu. Play is driven by notifications: the camera intro triggers the
 * countdown, the countdown starts the period, each finished shot resets the controller, and the
 * end of the period unlocks the camera. Static helpers gate a replay behind a rewarded video or a
 * currency purchase.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class IceBlockSmashGameSceneAdditions : GameSceneAdditions {
	public const string DailySmashGameSceneLoadedNotification = "DailySmashGameSceneAdditionsLoaded";

	private const string AdPointName = "resmashVideo";

	public PuckAnalyzer PuckAnalyzer;
	public IceBlockDebrisDisplayer IceBlockDebrisDisplayer;

	override protected string NotificationName {
		get { return DailySmashGameSceneLoadedNotification; }
	}

	public IceBlockSmashGame DailySmashGame { get; private set; }

	public GameObject[] IceBlockConfigurations;

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo) {
		base.LoadScene(game, userInfo);

		// Throws a cast exception unless the controller's game is an IceBlockSmashGame.
		DailySmashGame = (IceBlockSmashGame) Controller.Game;

		Controller.PuckAnalyzer = PuckAnalyzer;
		Controller.Goal.SetActive(false);
		Controller.GoalColliders.SetActive(false);
		Controller.ArenaConstants.GoalSize.x = 3.61f;
	}

	protected override void Awake() {
		base.Awake();

		// Reads Controller and DailySmashGame, which LoadScene assigns, so both must already be
		// set when this runs.
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, "GameSceneCameraIntroFinished", Controller);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(ShotFinished, "PlayerControllerFinishedShooting", Controller.PlayerController);
		// The literal equals the value of GameEvents.PeriodFinishedNotification, so the two must
		// stay in step.
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(PeriodOver, "GameEventPeriodFinished", Controller.Events);

		SelectIceConfig();

		// A bonus game starts play as soon as its message is dismissed, whatever the result;
		// otherwise the only answer to the day dialog that acts here is a non-Yes one, which
		// returns to the main menu.
		if (DailySmashGame.isBonusGame) {
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("Smash the ice blocks to win prizes!", "Crushed Ice!", "Start", null, null), delegate(MessageQueue.MessageResult result) {
				StartGameAfterIntroDialog();
			});
		} else {
			DialogQueue.QueueMessage(new ScenePrefabDialogMessage("DailySmashCurrentDayDialog", delegate (GameObject go) {
				go.GetComponent<DailySmashStartDialog>().SetupForGame(DailySmashGame);
			}, false), delegate (MessageQueue.MessageResult result) {
				if(result.Result != Dialog.Result.Yes) {
					SceneLoadHelper.RunOnLoad(MainMenuSceneController.LoadedNotification, SaveGame, null);
					UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
				}
			});
		}
	}

	/// <summary>
	/// Switches the HUD to its gameplay state, ends the pregame phase, then announces that a period
	/// is starting soon.
	/// </summary>
	private void StartGameAfterIntroDialog() {
		Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(GameEvents.IntermissionStateChangedNotification, Controller.Events, new Dictionary<string, object> {
			{ GameEvents.IntermissionStateKey, HudHider.IntermissionState.DuringGameplay }
		});
		Controller.EndPregamePhase();
		Controller.Events.PostNotification(GameEvents.PeriodStartingSoonNotification, null);
	}

	private void SelectIceConfig() {
		// Range with int arguments excludes the upper bound, so with three layouts the pick is 0,
		// 1 or 2, and the loop turns on exactly that one and turns off the rest.
		int randomConfig = UnityEngine.Random.Range(0, IceBlockConfigurations.Length);

		for (int index = 0; index < IceBlockConfigurations.Length; index++) {
			IceBlockConfigurations[index].SetActive(index == randomConfig);
		}
	}

	private void OnDestroy() {
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void StartGameAfterIntroAnimation(Rebar.Util.Notification note) {
		Controller.PlayCountdownAnimation();
	}

	public override void HandleCountdownFinished() {
		// The camera stays locked for the period; PeriodOver unlocks it.
		Controller.GameCamera.LockCamera = true;
		DailySmashGame.StartPeriod();
	}

	private void ShotFinished(Rebar.Util.Notification note) {
		Controller.Reset(true);
	}

	private void PeriodOver(Rebar.Util.Notification note) {
		Controller.GameCamera.LockCamera = false;
		Controller.SaveGame.GameData.Season.FinishedBonusGame = true;
	}

	public override void DialogsFinishedAfterGame() {
		// A paid-for replay loads a new non-bonus smash game with the same team logos; otherwise
		// bonus games go to the ladder and other games to the main menu.
		if(SaveGame.GameData.DailySmash.PaidForNextPlay) {
			var game = new IceBlockSmashGame(SaveGame, false);
			var userInfo = new Dictionary<string, object>();
			userInfo[GameEvents.GameInstanceKey] = game;
			userInfo[GameEvents.PlayerLogoKey] = Controller.GetTeamLogo(0);
			userInfo[GameEvents.OpponentLogoKey] = Controller.GetTeamLogo(1);

			SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", SaveGame, userInfo);
		} else if (DailySmashGame.isBonusGame) {
			SceneLoadHelper.RunOnLoad(LadderController.LadderSceneLoadedNotification, SaveGame, null);
			UnityEngine.SceneManagement.SceneManager.LoadScene("LadderScene");
		} else {
			SceneLoadHelper.RunOnLoad(MainMenuSceneController.LoadedNotification, SaveGame, null);
			UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
		}
	}

	public override void DisplayGameEndScreen(Dictionary<string, object> userInfo) {
		Controller.QueueDeferred("DailySmashPrizeDialog", userInfo, null);
	}

	/// <summary>
	/// Calls runWhenDone(true) only when a replay is secured: it is already paid for, a rewarded
	/// video completes, or currency is spent after no video is available. Declining, a failed
	/// purchase and any other ad result all pass false. The callback may be null.
	/// </summary>
	public static void PromptToPayToPlayAgain(IceBlockSmashGame game, Action<bool> runWhenDone) {
		var saveGame = game.SaveGame;
		var smashData = saveGame.GameData.DailySmash;

		if(smashData.CanPlay) {
			if(smashData.PaidForNextPlay) {
				if(runWhenDone != null) {
					runWhenDone(true);
				}
			} else {
				new IncentivizedVideoLoader(saveGame, AdPointName, result => {
					if(result == Rebar.Sauron.IncentivizedAdResult.Completed) {
						smashData.PaidForNextPlay = true;
						if(runWhenDone != null) {
							runWhenDone(true);
						}
					} else if(result == Rebar.Sauron.IncentivizedAdResult.ContentUnavailable) {
						var price = (SecureValue) game.ReplayCost;
						var currencyName = "Silver Pucks";
						var currency = saveGame.Currency.Basic;

						MessageQueue.GameMessages.QueueMessage(new DialogMessage("A video couldn't be loaded at this time. Would you like to spend "
							+ price + " " + currencyName + " to play again instead?", "No Video", "Yes", "No", null), dialogResult => {
							if(dialogResult.Result == Dialog.Result.Yes) {
								if (currency.Spend ((int) price, -2, 1, saveGame, "Daily Smash Dialog")) {
									smashData.PaidForNextPlay = true;
									if(runWhenDone != null) {
										runWhenDone(true);
									}
								} else {
									// Reports the shortfall; for example, a price of 50 with a
									// balance of 20 gives 30.
									new PurchaseResultError(currency.CurrencyType, (int)price - currency.Balance, "Daily Smash Dialog").HandlePurchaseResult(saveGame, null, null, null);
									if(runWhenDone != null) {
										runWhenDone(false);
									}
								}
							} else {
								if(runWhenDone != null) {
									runWhenDone(false);
								}
							}
						});
					} else {
						if(runWhenDone != null) {
							runWhenDone(false);
						}
					}
				}, null);
			}
		} else {
			// When CanPlay is false the player is told no plays are left, and the callback gets
			// false straight away without waiting for the dialog.
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("You have already played the daily smash 3 times today. " +
				"Please come back tomorrow to play again!", "No smashes left", "OK", null, null));

			if(runWhenDone != null) {
				runWhenDone(false);
			}
		}
	}

	/// <summary>
	/// A completed video refreshes the reset time and recomputes the days missed, which keeps the
	/// streak; the callback receives whether the video completed.
	/// </summary>
	public static void WatchVideoToResumeStreak(IceBlockSmashGame game, Action<bool> runWhenDone) {
		var saveGame = game.SaveGame;

		new IncentivizedVideoLoader(saveGame, AdPointName, result => {
			var wasCompleted = result == Rebar.Sauron.IncentivizedAdResult.Completed;
			if(wasCompleted) {
				// The video ad allowed streak resume
				saveGame.GameData.DailySmash.UpdateResetTime();
				game.UpdateDaysMissed();
			}

			if(runWhenDone != null) {
				runWhenDone(wasCompleted);
			}
		}, null);
	}

	public static void PreloadVideo() {
		// Starts loading the rewarded video for the same ad point, so that it is ready when
		// requested.
		Rebar.Sauron.AdManager.Instance.EnsureIncentivizedInterstitialLoading(AdPointName);
	}
}
