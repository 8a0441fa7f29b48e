/*
 * Drives the daily smash variant of the game scene and its replay flow. Awake registers observers,
 * activates one random ice-block layout and queues the day dialog. The camera intro starts the
 * countdown, the countdown locks the camera and starts the single period, each finished shot
 * resets the controller, and the period's end unlocks the camera. After the game the scene reloads
 * with a fresh game only if a replay was paid for. Static helpers grant that replay or resume a
 * streak through a rewarded video or currency.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using Rebar.Sauron;
using static MessageQueue;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// DailySmashGameSceneAdditions
/// </summary>
public class DailySmashGameSceneAdditions : GameSceneAdditions
{
	/// <summary>
	/// Scene loaded notification name
	/// </summary>
	public const string DailySmashGameSceneLoadedNotification = "DailySmashGameSceneAdditionsLoaded";

	/// <summary>
	/// One ad placement is shared by the replay prompt, the streak-resume video and PreloadVideo,
	/// so preloading warms the placement the prompts play.
	/// </summary>
	private const string AdPointName = "resmashVideo";

	protected override string NotificationName 
	{
		get { return DailySmashGameSceneLoadedNotification; }
	}

	/// <summary>
	/// Gets the <see cref="DailySmashGameSceneAdditions"/>'s game instance.
	/// </summary>
	/// <value>The game.</value>
	public DailySmashGame DailySmashGame {
		get;
		private set;
	}

	public PuckAnalyzer PuckAnalyzer;
	public IceBlockDebrisDisplayer IceBlockDebrisDisplayer;
	public GameObject[] IceBlockConfigurations;

	/// <summary>
	/// Loads the scene. Set up the controller.
	/// </summary>
	/// <param name="game">Game.</param>
	/// <param name="userInfo">User info.</param>
	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		// The cast requires LoadScene to receive a DailySmashGame; any other Game type throws
		// InvalidCastException here.
		this.DailySmashGame = (DailySmashGame)Controller.Game;
		Controller.PuckAnalyzer = PuckAnalyzer;

		Controller.Goal.SetActive(false);
		Controller.GoalColliders.SetActive(false);

		Controller.ArenaConstants.GoalSize.x = 3.61f;
	}

	/// <summary>
	/// Awake function
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, "GameSceneCameraIntroFinished", Controller, false);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(ShotFinished, "PlayerControllerFinishedShooting", Controller.PlayerController, false);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(PeriodOver, "GameEventPeriodFinished", Controller.Events, false);

		SelectIceConfig();

		// The dialog is set up with the game cast to IceBlockSmashGame, so this scene expects that
		// subclass; any result other than Yes leaves for the main menu without starting play.
		DialogQueue.QueueMessage(new ScenePrefabDialogMessage("DailySmashCurrentDayDialog", delegate(GameObject go) {
			go.GetComponent<DailySmashStartDialog>().SetupForGame((IceBlockSmashGame)DailySmashGame);
		}), delegate(MessageResult result) {
			if (result.Result != Dialog.Result.Yes) {
				// navigate back to main menu
				SceneLoadHelper.RunOnLoad("MainMenuLoaded", SaveGame);
				SceneManager.LoadScene("MainMenu");
			}
		});
	}

	private void SelectIceConfig()
	{
		// Random.Range with int arguments excludes the upper bound, so with 3 layouts config is 0,
		// 1 or 2 and exactly one stays active; an empty array leaves the loop doing nothing.
		int config = UnityEngine.Random.Range(0, IceBlockConfigurations.Length);
		for (int i = 0; i < IceBlockConfigurations.Length; i++)
		{
			IceBlockConfigurations[i].SetActive(i == config);
		}
	}

	void OnDestroy()
	{
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void StartGameAfterIntroAnimation(Rebar.Util.Notification note)
	{
		Controller.PlayCountdownAnimation();
	}

	/// <summary>
	/// Start a game when the countdown finishes
	/// </summary>
	public override void HandleCountdownFinished()
	{
		Controller.GameCamera.LockCamera = true;

		DailySmashGame.StartPeriod();
	}

	/// <summary>
	/// Reset the controller (place new shot, etc) when a shot finishes
	/// </summary>
	/// <param name="note">Note.</param>
	private void ShotFinished(Rebar.Util.Notification note)
	{
		// Runs for every shot the player controller finishes, so the next shot is placed after
		// each one.
		Controller.Reset(true);
	}
	
	void PeriodOver(Notification note)
	{
		Controller.GameCamera.LockCamera = false;
	}

	public override void DialogsFinishedAfterGame()
	{
		// DailySmashGame.UpdateDaysPlayed skips advancing CompletedDays while this flag is true
		// and then clears it, so a paid replay plays the same day again rather than the next.
		if (this.SaveGame.GameData.DailySmash.PaidForNextPlay)
		{
			// IceBlockSmashGame derives from DailySmashGame, whose constructor re-reads the save,
			// so the day, replay cost and prize layout are rebuilt rather than carried over.
			DailySmashGame game = new IceBlockSmashGame(this.SaveGame);
			Dictionary<string, object> userInfo = new Dictionary<string, object>();
			userInfo["GameInstance"] = game;
			userInfo["PlayerLogo"] = Controller.GetTeamLogo(0);
			userInfo["OpponentLogo"] = Controller.GetTeamLogo(1);
			SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", this.SaveGame, userInfo);
		}
		else
		{
			// navigate back to main menu
			SceneLoadHelper.RunOnLoad("MainMenuLoaded", SaveGame);
			SceneManager.LoadScene("MainMenu");
		}
	}

	/// <summary>
	/// Once a game finishes, present the appropriate summary for a daily smash game
	/// </summary>
	public override void DisplayGameEndScreen(Dictionary<string, object> userInfo)
	{
		Controller.QueueDeferred("DailySmashPrizeDialog", userInfo, null);
	}

	public static void PromptToPayToPlayAgain(DailySmashGame game, Action<bool> runWhenDone)
	{
		SaveGame saveGame = game.SaveGame;
		DailySmashData smashData = saveGame.GameData.DailySmash;
		// CanPlay is checked first, so a player out of plays gets the limit dialog and false even
		// if a replay is already paid for.
		if (smashData.CanPlay)
		{
			if (smashData.PaidForNextPlay)
			{
				if (runWhenDone != null)
				{
					runWhenDone(true);
				}
			}
			else
			{
				// Each path through this callback calls runWhenDone at most once, with true only
				// after PaidForNextPlay has been set.
				IncentivizedVideoLoader v = new IncentivizedVideoLoader(saveGame, AdPointName, delegate(IncentivizedAdResult result)
				{
					if (result == IncentivizedAdResult.Completed)
					{
						smashData.PaidForNextPlay = true;
				
						if (runWhenDone != null)
						{
							runWhenDone(true);
						}
					}
					else if (result == IncentivizedAdResult.ContentUnavailable)
					{
						// Only when no video content is available is the replay offered for the
						// game's ReplayCost in basic currency; any other result reports false.
						SecureValue price = game.ReplayCost;
						string currencyName = "Silver Pucks";
						Currency currency = saveGame.Currency.Basic;
						MessageQueue.GameMessages.QueueMessage(new DialogMessage("A video couldn't be loaded at this time. Would you like to spend " + price + " " + currencyName + " to play again instead?", "No Video", "Yes", "No"), delegate(MessageResult dialogResult) {
							if (dialogResult.Result == Dialog.Result.Yes)
							{
								if (currency.Spend(price, -2, 1, saveGame, "Daily Smash Dialog"))
								{
									smashData.PaidForNextPlay = true;

									if (runWhenDone != null)
									{
										runWhenDone(true);
									}
								}
								else
								{
									// The shortfall is passed on, e.g. a price of 2000 with a
									// balance of 500 gives 1500, and the caller is then told
									// false.
									new PurchaseResultError(currency.CurrencyType, price - currency.Balance, "Daily Smash Dialog").HandlePurchaseResult(saveGame, null, null);
									if (runWhenDone != null)
									{
										runWhenDone(false);
									}
								}
							}
							else
							{
								if (runWhenDone != null)
								{
									runWhenDone(false);
								}
							}
						});
					}
					else
					{
						if (runWhenDone != null)
						{
							runWhenDone(false);
						}
					}
				});
			}
		}
		else
		{
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("You have already played the daily smash 3 times today. Please come back tomorrow to play again!", "No smashes left", "OK"), null);
			if (runWhenDone != null)
			{
				runWhenDone(false);
			}
		}
	}

	public static void WatchVideoToResumeStreak(DailySmashGame game, Action<bool> runWhenDone)
	{
		SaveGame saveGame = game.SaveGame;

		IncentivizedVideoLoader v = new IncentivizedVideoLoader(saveGame, AdPointName, delegate(IncentivizedAdResult result)
		{
			// Only a completed video counts: the reset time is moved and the game's missedDays
			// re-read from save data before runWhenDone hears the outcome.
			bool winVideo = result == IncentivizedAdResult.Completed;
			if (winVideo)
			{
				saveGame.GameData.DailySmash.UpdateResetTime();
				game.UpdateDaysMissed();
			}
			
			if (runWhenDone != null)
			{
				runWhenDone(winVideo);
			}
		});
	}

	public static void PreloadVideo()
	{
		// Starts loading the shared placement so a later prompt can use it.
		AdManager.Instance.EnsureIncentivizedInterstitialLoading(AdPointName);
	}
}
