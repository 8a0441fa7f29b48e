using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class VersusGameSceneAdditions : GameSceneAdditions
{
	public const string VersusGameSceneLoadedNotification = "VersusGameSceneLoaded";
	private bool rematchRequested;

	protected override string NotificationName {
		get {
			return VersusGameSceneLoadedNotification;
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		NotificationCenter.DefaultCenter.AddObserver(PeriodOver, "GameEventPeriodFinished", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(GameForfeit, "GameEventGameForfeit", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, "GameSceneCameraIntroFinished", Controller);
		// Versus games allow an interstitial at the end of the game.
		Controller.AllowInterstitialAtEndOfGame = true;
	}

	private void Start()
	{
		// The first player's power-up screen is queued before the first period.
		Controller.QueueDeferred("VersusPeriodPowerUpScreen1");
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	/// <summary>
	/// Starts the game after the camera intro animation.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void StartGameAfterIntroAnimation(Notification note) {
		Controller.PlayCountdownAnimation();
	}
	
	/// <summary>
	/// Periods the over.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void PeriodOver(Notification note) {
		if (currentModule != null) {
			currentModule.SetHidden(true);
		}

		if (!Controller.Game.GameOver) {
			// The next player's power-up screen is queued: index 0 queues screen 2, index 1 queues
			// screen 1.
			int playerToQueue = Controller.Game.ActivePlayerIndex == 0 ? 2 : 1;
			Controller.QueueDeferred("VersusPeriodPowerUpScreen" + playerToQueue);
		}
	}
	
	/// <summary>
	/// Forfeits the game.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void GameForfeit(Notification note) {
		SceneLoadHelper.RunOnLoad("MainMenuLoaded", Controller.SaveGame, null);
		TelratraSaveManager.Instance.SaveData(false, false);
		UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
	}
	
	/// <summary>
	/// Dialogses the finished. Either rematches or returns to main menu depending on which button was pressed.
	/// </summary>
	public override void DialogsFinishedAfterGame() {
		// rematchRequested is set only by Rematch and never cleared here.
		if (rematchRequested) {
			RestartGame();
		} else {
			ReturnToMainMenu();
		}
	}
	
	/// <summary>
	/// Sets the rematch flag, so we know to start a new game rather than return to the main menu.
	/// </summary>
	public void Rematch() {
		rematchRequested = true;
	}
	
	/// <summary>
	/// Return to the main menu.
	/// </summary>
	private void ReturnToMainMenu() {
		// The main-menu-loaded handler is registered and the data saved before the main menu scene
		// loads.
		SceneLoadHelper.RunOnLoad("MainMenuLoaded", SaveGame, null);
		TelratraSaveManager.Instance.SaveData(false, false);
		UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
	}
	
	/// <summary>
	/// Restart the game.
	/// </summary>
	public void RestartGame() {
		System.Action<bool> callback = delegate(bool result) {
			if (result) {
				// A rematch makes a new VersusGame with the same players and logos.
				VersusGame game = new VersusGame(SaveGame, Controller.Game.Players);
				Dictionary<string, object> userInfo = new Dictionary<string, object>();
				userInfo.Add("GameInstance", game);
				userInfo.Add("PlayerLogo", Controller.GetTeamLogo(0));
				userInfo.Add("OpponentLogo", Controller.GetTeamLogo(1));
				SceneLoadHelper.RunOnLoad("GameSceneLoaded", Controller.SaveGame, userInfo);
				TelratraSaveManager.Instance.SaveData(false, false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
			} else {
				ReturnToMainMenu();
			}
		};
		// The scene reloads only if stamina is spent; otherwise the game goes back to the main
		// menu.
		StaminaSpender.SpendStamina(SaveGame, "InsufficientStaminaVersusGameScreen", callback);
	}

	public override void HandleCountdownFinished ()
	{
		Controller.Game.StartPeriod();
		// Before the first period finishes the first module is shown; after that the current
		// module is shown again.
		if (Controller.Game.PeriodsFinished == 0) {
			ShowNextModule();
		} else if (currentModule != null) {
			currentModule.SetHidden(false);
		}
	}

	public override void DisplayGameEndScreen (Dictionary<string, object> userInfo)
	{
		Controller.QueueDeferred("VersusGameOverScreen", userInfo, delegate(MessageQueue.MessageResult result) {
			// Banners are allowed again once the game-over screen's result comes back.
			BannerOverlays.AllowBanners = true;
		});
	}
}
