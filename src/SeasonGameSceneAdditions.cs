using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// Season-mode flow for the game scene: pre-game and per-period screens, tutorial prompts, scripted
/// Belvaren messages, coach dialogs, forfeits, restarts and mulligans.
/// </summary>
public class SeasonGameSceneAdditions : GameSceneAdditions {

	public const string SeasonGameSceneLoadedNotification = "SeasonGameSceneAdditionsLoaded";

	public VsScreen VsScreen;

	protected override string NotificationName { get { return SeasonGameSceneLoadedNotification; } }

	// A list of message IDs for the Belvaren file that have already been
	// displayed. If the player replays a game, we don't want to display
	// messages they have already seen.
	private List<string> DisplayedBelvarenMessages = new List<string>();

	protected override void Awake() {
		base.Awake();

		NotificationCenter.DefaultCenter.AddObserver(PeriodOver, "GameEventPeriodFinished", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(GameForfeit, "GameEventGameForfeit", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(StartGameAfterIntroAnimation, "GameSceneCameraIntroFinished", Controller);
		NotificationCenter.DefaultCenter.AddObserver(DidDismissMessage, "MessageQueueDidDismissMessage", DialogQueue );
		NotificationCenter.DefaultCenter.AddObserver(WillDisplayMessage, "MessageQueueWillDisplayMessage", DialogQueue );
        
		// Lets the controller show an interstitial when a season game ends.
		Controller.AllowInterstitialAtEndOfGame = true;
	}

	// Use this for initialization
	void Start () {
		Pregame();
	}

	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// The order of the queue is the order the player sees: the VS screen, then the power-up
	/// screen, then any tutorial.
	/// </summary>
	void Pregame() {
			
		// Queue up a VS screen to kick things off
		VsScreen.SetController(Controller);
		DialogQueue.QueueMessage(VsScreen);

		// Then add the power-up information screen
		Controller.QueueDeferred("SeasonGamePeriodPowerUpScreen");

		// Then check if we need a tutorial dialog
		CheckAndQueueTutorialDialog();
	}

	void StartGameAfterIntroAnimation(Notification note) {
		Controller.PlayCountdownAnimation();
	}

	void PeriodOver(Notification note) {

		// Before the next animation is shown, hide the current one if it exists.
		if(currentModule != null) {
			currentModule.SetHidden(true);
		}
				
		// There's only one drop-down per period
		if ( Controller.Game.PeriodsFinished < Controller.Game.PeriodsPerGame ) {

			// Then add the power-up information screen
			Controller.QueueDeferred("SeasonGamePeriodPowerUpScreen");

			// Then check if we need a tutorial dialog
			CheckAndQueueTutorialDialog();
		}
	}

	/// <summary>
	/// This is a priority chain. The first check that returns a resource wins, so at most one
	/// tutorial is queued per call. Each successful check marks its tutorial as seen right away, so
	/// the next call moves on down the list.
	/// </summary>
	void CheckAndQueueTutorialDialog() {
		string tutorialResource = null;

		// Check and see if the player is shown a special target type for the first time.
		tutorialResource = tutorialResource ?? CheckTutorialScreen("Gameplay.Defender.Global.Probability", "DefenderTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1005.Unlocked", "DefenderStickTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.Shield, "ShieldTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1008.Unlocked", "ShieldStickTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreen("Gameplay.Goalie.Probability", "GoalieTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1003.Unlocked", "GoalieStickTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.WaterBottle, "WaterbottleTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1009.Unlocked", "WaterbottleStickTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.BasicCurrency, "CurrencyTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1012.Unlocked", "CurrencyStickTutorialDialog");
		
		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.TimeAdd, "TimeTargetTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.SmallNegative, "NegativeTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.MediumNegative, "NegativeTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.LargeNegative, "NegativeTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1002.Unlocked", "NegativeStickTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetType(TargetStyle.TimeRemove, "NegativeTimeTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreen("StoreItem.1007.Unlocked", "FreezeTargetsStickTutorialDialog");

		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetHP(2, "IceTargetTutorialDialog");
		tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetHP(3, "ArmorTargetTutorialDialog");

		// Can't defer a power stick tutorial dialog until the player has seen the ice and armor dialogs
		if ((SaveGame.Prefs.GetHasSeenTutorial("IceTargetTutorialDialog")) && (SaveGame.Prefs.GetHasSeenTutorial("ArmorTargetTutorialDialog"))) {
			tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetHP(2, "PowerStickTutorialDialog");
			tutorialResource = tutorialResource ?? CheckTutorialScreenForTargetHP(3, "PowerStickTutorialDialog");
		}

		// If there's a tutorial to be shown, queue it up
		if ( tutorialResource != null ) {

			// The callback fills userInfo. It is passed to QueueDeferred right after, so it relies
			// on the dictionary being filled before the deferred dialog reads it.
			var userInfo = new Dictionary<string, object>();

			PrefabLoader.Load(tutorialResource, delegate (GameObject obj) {

				// Don't modify the prefab... make an instance of it first.
				obj = (GameObject)UnityEngine.Object.Instantiate(obj);

				// The dialog needs an instance of TutorialDialogResources
				TutorialDialogResources resources = obj.GetComponent<TutorialDialogResources>();
				userInfo.Add("TutorialDialogResources", resources);
			});
			
			Controller.QueueDeferred("SeasonGameTutorialDialog", userInfo);
		}
	}

	string CheckTutorialScreenForTargetType(TargetStyle targetStyle, string tutorialResource)
	{
		return CheckTutorialScreenForTarget(delegate (Target t) { return t.Type.Style == targetStyle; }, tutorialResource);
	}

	string CheckTutorialScreenForTargetHP(int hp, string tutorialResource)
	{
		return CheckTutorialScreenForTarget(delegate (Target t) { return t.Type.HP == hp; }, tutorialResource);
	}

	/// <summary>
	/// Returns the resource name, marking it seen, if any target in the current regular plays or in
	/// any active special play matches func. Otherwise returns null.
	/// </summary>
	string CheckTutorialScreenForTarget(Func<Target, bool> func, string tutorialResource)
	{
		// If we're already seen it, don't both checking the target
		// collection, just exit right away.
		if ( SaveGame.Prefs.GetHasSeenTutorial(tutorialResource) == true ) {
			return null;
		}

		// Check every 'play' in the active Drum Beat...
		BelvarenTime dbTime = new BelvarenTime(SaveGame, Controller.Game);
		var allPlays = Belvaren.Instance.Games.GetPlays(new IndexPath(dbTime));
		int count = allPlays.UniquePlayCount;
		for (int i = 0; i < count; i++)
		{
			var play = allPlays[i];
			foreach(var t in play.Targets)
			{
				if (func(t))
				{
					SaveGame.Prefs.SetHasSeenTutorial(tutorialResource, true);
					return tutorialResource;
				}
			}
		}

		// If there were no hits in the regular plays, check the special plays
		int spIndex = -1;
		foreach (var sp in Belvaren.Instance.SpecialPlays)
		{
			spIndex++;
			var key = "SpecialPlays." + spIndex + ".Probability";

			if (Belvaren.Instance.GetValue(key, dbTime) > 0)
			{

				foreach (var t in sp.Play.Targets)
				{
					if (func(t))
					{
						SaveGame.Prefs.SetHasSeenTutorial(tutorialResource, true);
						return tutorialResource;
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Walks forward through change times of belvarenValue while they stay in the same season,
	/// series, game and period. It returns the resource at the first positive value.
	/// </summary>
	string CheckTutorialScreen(string belvarenValue, string tutorialResource) {
		if ( SaveGame.Prefs.GetHasSeenTutorial(tutorialResource) ) {
			return null;
		}
		
		Belvaren belvaren = Belvaren.Instance;
		
		// Peek into the belvaren to just to check the win chance value
		BelvarenTime lastDBTime;
		BelvarenTime dbTime = new BelvarenTime(SaveGame, Controller.Game);
		
		// Repeat until we have evaluated all drum beat entries that are found.
		do {
			lastDBTime = dbTime;
			
			float floatVal = (float)belvaren.GetValue(belvarenValue, lastDBTime, Controller.Game);
			if (floatVal > 0) {
				// If we found a value, we're done!
				SaveGame.Prefs.SetHasSeenTutorial(tutorialResource, true);
				return tutorialResource;
			}
			
			// Move to the next change time for this value
			dbTime = belvaren.GetNextChangeTime(belvarenValue, lastDBTime);
		} while ( dbTime.Season == lastDBTime.Season && dbTime.Series == lastDBTime.Series && 
				 dbTime.Game == lastDBTime.Game && dbTime.Period == lastDBTime.Period);

		// We found nothing, just quit.
		return null;
	}

	/// <summary>
	/// The forfeit is recorded on the game and saved before the main menu loads. RunOnLoad is
	/// registered first so it is in place when the scene's loaded notification fires.
	/// </summary>
	void GameForfeit(Notification note) {
		SeasonGame game = (SeasonGame)Controller.Game;
		
		// Set the number of wins and losses appropriately
		game.FinishGame(SaveGame, false, true);
		
		// Immediately go to the main menu scene to end the game.
		SceneLoadHelper.RunOnLoad("MainMenuLoaded", Controller.SaveGame);
		TelratraSaveManager.Instance.SaveData( false );
		UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
	}

	void DidDismissMessage( Notification note ) {
		// Get the message that was dismissed
		var message = (IQueueableMessage)note.UserInfo["message"];
		var messageID = message.ID;

		// See if we have a message to display...
		Belvaren belvaren = Belvaren.Instance;
		var messages = belvaren.GetEvent("message", new BelvarenTime(Controller.SaveGame, Controller.Game));
		DisplayBelvarenMessages(messages, "after", messageID);
	}

	void WillDisplayMessage( Notification note ) {
		// Get the message that was shown
		var message = (IQueueableMessage)note.UserInfo["message"];
		var messageID = message.ID;
		
		// See if we have a message to display...
		Belvaren belvaren = Belvaren.Instance;
		var messages = belvaren.GetEvent("message", new BelvarenTime(Controller.SaveGame, Controller.Game));
		DisplayBelvarenMessages(messages, "before", messageID);
	}

	/// <summary>
	/// Shows at most one not-yet-shown message per call, the first whose "after" or "before" key
	/// names dialogName. A message with no messageID shares the fallback key, so only one such
	/// message can ever be shown.
	/// </summary>
	void DisplayBelvarenMessages(List<Dictionary<string, object>> messages, string afterOrBefore, string dialogName) {
		// If there are no queued messages, just quit now
		if ( messages == null ) return;

		foreach (var message in messages)
		{
			// Only display the message once, if it is triggered after a particular message.
			if ( DisplayedBelvarenMessages.Contains(message.Get("messageID", "(no message ID)")) == false ) {
				if (dialogName == message.Get(afterOrBefore, default(string)))
				{
					DisplayBelvarenMessage(message);
					break;
				}
			}
		}
	}

	void DisplayBelvarenMessage(Dictionary<string, object> message) {

		// Display the message.
		string messageID = message.Get("messageID", "(no message ID)");
		DisplayedBelvarenMessages.Add(messageID);

		// We have to insert the message into the queue because an unspecified amount
		// of messages are already queued... and the DisplayBelvarenMessages() method
		// is called when the current message is dismissed. Adding the message in this
		// fashion ensures it will be displayed right away.
		DialogQueue.InsertMessage(0, new DialogMessage(message.Get("message", "No Message"),
													   message.Get("title", "Alert"), "OK", null, messageID));
	}

	/// <summary>
	/// The series number is moved back by one after a win so that it refers to the series just
	/// played. A value of -1 marks the championship game.
	/// </summary>
	void CheckAndQueueEndGameCoachMessage() {
		SeasonGame game = (SeasonGame)Controller.Game;

		// Only display side messages for the first few series in which the
		// player is exposed to new features, such as the playoffs.
		var season = SaveGame.GameData.Season;
		var currentSeriesNumber = season.SeriesNumber;

		// 'currentSeriesNumber' is probably the NEXT series for the player
		// to play. We have to check the one between this value and the current
		// series.
		var seriesNumber = currentSeriesNumber;

		// Win or lose, we want to examine the series we just played.
		if(game.PlayerWon()) {
			--seriesNumber;
		}

		// If this is the championship game, just show a message.
		bool championshipGame = false;

		if (seriesNumber == -1) {
			championshipGame = true;
		}

		string dialogName = String.Empty;
		if ( Season.IsRegularSeason(seriesNumber) && championshipGame == false ) {
			// We want to know if this is one of the series agains the top 8 teams,
			// aka the playoff teams.
			if(SeasonManager.GetSeason(SaveGame).IsRegularSeasonSeriesAgainstPlayoffTeam(seriesNumber)) {

				// We can display both dialogs: "win" and "lose".
				if((!SaveGame.Prefs.GetHasSeenTutorial("PostToughTeamsWinDialog") && game.PlayerWon()) ||
				   (!SaveGame.Prefs.GetHasSeenTutorial("PostToughTeamsLoseDialog") && !game.PlayerWon())) {

					dialogName = "tutorial_toughteams";

					// Remember that we have viewed this message now to avoid viewing it again.
					if(!SaveGame.Prefs.GetHasSeenTutorial("PostToughTeamsWinDialog")) {
						SaveGame.Prefs.SetHasSeenTutorial("PostToughTeamsWinDialog", game.PlayerWon());
					}
					if(!SaveGame.Prefs.GetHasSeenTutorial("PostToughTeamsLoseDialog")) {
						SaveGame.Prefs.SetHasSeenTutorial("PostToughTeamsLoseDialog", !game.PlayerWon());
					}
				}
			}
		}
		else if( Season.IsPlayoffSeries(seriesNumber) && championshipGame == false ) {
			if(!SaveGame.Prefs.GetHasSeenTutorial("PostPlayoffsDialog")) {
				SaveGame.Prefs.SetHasSeenTutorial("PostPlayoffsDialog", true);
				dialogName = "tutorial_stanleycupplayoffs";
			}
		}
		else if (Season.IsChampionshipSeries(seriesNumber) || championshipGame == true ) {
			if(!SaveGame.Prefs.GetHasSeenTutorial("PostCupDialog")) {
				SaveGame.Prefs.SetHasSeenTutorial("PostCupDialog", true);
				dialogName = "tutorial_stanleycupfinal";
			}
		}

		// Display the appropriate coach dialog
		if(!String.IsNullOrEmpty(dialogName)) {

			if(game.PlayerWon()) {
				dialogName += "_win";
			}
			else {
				dialogName += "_lose";
			}

			// Wait for the ladder to load (since we're going to jump there pretty quickly)
			SceneLoadHelper.RunOnLoad("LadderSceneLoaded",  delegate( Notification ladderSceneNote ) {
				
				// Message queue already exists in this scene - use it.
				MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage(dialogName));
			});
		}
	}

	public override void DialogsFinishedAfterGame() {
		// When we're done with all our dialogs, start a new game.
		var series = SaveGame.GameData.Season.CurrentSeries;

		// A series with no wins and no losses means the series just ended and was reset, so the
		// player goes to the ladder. Otherwise the series continues with another game.
		if ( series.Wins + series.Losses == 0 ) {
			
			// Take the player to the ladder...
			CheckAndQueueEndGameCoachMessage();

			TelratraSaveManager.Instance.SaveData( false );

			if (TeamPlayPostGameBanner.ContinueToTeamPlay) {
				TeamPlayPostGameBanner.ContinueToTeamPlay = false;
				TournamentRegistrationSceneController.GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame);
			} else {
				SceneLoadHelper.LoadWithBusyIndicator("LadderScene", "LadderSceneLoaded", SaveGame, null);
			}
		}
		else {
			
			// Do we want mulligans?
			if (TeamPlayPostGameBanner.ContinueToTeamPlay) {
				TeamPlayPostGameBanner.ContinueToTeamPlay = false;
				TournamentRegistrationSceneController.GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame);
			} else {
				// ConsumeMulligan's result decides whether the restart is free or spends stamina.
				RestartGame(series.ConsumeMulligan());
			}

		}

	}

	public override bool MainContentHidden {
		get {
			return base.MainContentHidden;
		}
		set {
			base.MainContentHidden = value;
		}
	}

	/// <summary>
	/// If the stamina purchase fails, the player goes to the ladder instead of starting a new game.
	/// </summary>
	public void RestartGame(bool freeGame) {
		System.Action<bool> loadGameForPurchaseResult = delegate(bool result) {
			if (result) {
				// We want a new game now...
				TargetSmashGame newGame = new SeasonGame(Controller.SaveGame);
				Dictionary<string, object> info = new Dictionary<string, object>();
				info[ "GameInstance" ] = newGame;
				info[ "PlayerLogo" ] = Controller.GetTeamLogo(0);
				info[ "OpponentLogo" ] = Controller.GetTeamLogo(1);
				
				SceneLoadHelper.RunOnLoad("GameSceneLoaded", Controller.SaveGame, info);
				TelratraSaveManager.Instance.SaveData( false );
				UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
			} else {
				SceneLoadHelper.RunOnLoad("LadderSceneLoaded", SaveGame );
				TelratraSaveManager.Instance.SaveData( false );
				UnityEngine.SceneManagement.SceneManager.LoadScene("LadderScene");
			}
		};
		
		if (freeGame) {
			loadGameForPurchaseResult(true);
		} else {
			StaminaSpender.SpendStamina(SaveGame, "InsufficientStaminaGameScreen",
                                        loadGameForPurchaseResult);
		}
	}

	public override void HandleCountdownFinished() {

		// Mark that a game is in progress to make sure we close the game
		// if the user hits the home button, etc.
		SaveGame.GameData.Season.CurrentSeries.GameInProgress = true;

		Controller.Game.StartPeriod();

		// Now we can show message windows to display team
		// logos and such at the begining of the game.
		if ( Controller.Game.PeriodsFinished == 0 ) {
			ShowNextModule();
		}
		else if ( currentModule != null ) { 
			// UN-Hide the module since we don't need it any more.
			currentModule.SetHidden(false);
		}
	}

	public override void DisplayGameEndScreen(Dictionary<string, object> userInfo) {
		// Now we need the period over screen
		Controller.QueueDeferred("SeasonGameEndScreen", userInfo,
			delegate (MessageQueue.MessageResult result) {
				
				// At this point, any banner currently covering the screen can be dismissed
				BannerOverlays.AllowBanners = true;
			}
		);
	}

	public override void DisplayFinalGameEndScreen(Dictionary<string, object> userInfo) {
		SeasonGame game = (SeasonGame)Controller.Game;

		// The mulligan choice is reported to the game when the dialog closes; Yes means the
		// mulligan is taken.
		if (game.NeedsMulligan) {
			DialogQueue.QueueMessage(new ScenePrefabDialogMessage("MulliganDialog", delegate (GameObject loadedObject) {
				MulliganDialog dialog = loadedObject.GetComponent<MulliganDialog>();
				dialog.Initialize(Controller.SaveGame, DialogQueue);
			}), delegate(MessageQueue.MessageResult result) {
				game.MulliganChosen(result.Result == Dialog.Result.Yes);
			});
		}

		if (TelratraSaveManager.Instance.CheckForSigninError()) {
			var flow = new FacebookSigninErrorFlow(SaveGame, false, DialogQueue, null);
			flow.StartFlow();
		}
	}

}
