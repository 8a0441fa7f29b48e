/*
 * Drives the main menu scene. On start it authenticates game services, restores pending purchases,
 * settles any game left unfinished, queues tutorial and unlock dialogs, and syncs the sign-in and
 * team play buttons with the Facebook login state. The public navigation methods load other scenes
 * through SceneLoadHelper, often only after a queued dialog or a login completes. Most prompts go
 * through MessageQueue.GameMessages, and Exit does nothing while any queue is active. OnDestroy
 * removes the notification observer and the advertising handler that Start added.
 */
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar;

public class MainMenuSceneController : SceneController
{
	public const string LoadedNotification = "MainMenuLoaded";
	protected override string NotificationName
	{
		get
		{
			return LoadedNotification;
		}
	}

	TutorialGame tutorialGame;

	public InboxOpener InboxDisplayer;
	public OpenSettings SettingsDisplayer;
	public Button SignInButton;
	public Button SwitchAccountButton;
	public Button VersusModeButton;
	public Button TeamPlayButton;
	public Button TeamPlayWarningButton;
	public SpriteRenderer FacebookProfileDisplayer;
	public Sprite DefaultProfileImage;
	public GameObject GameServicePrefab;
	public GameObject GameServicesParent;
	public FacebookRequestHandler FacebookRequestHandler;


	void Start()
	{
		// Advertising actions of type inbox open the inbox; this handler is detached again in
		// OnDestroy.
		AdvertisingEvents.Instance.AppAction += HandleAdvertisingAction;

		AchievementsManager.MoveBannersToBottom();

		GameServices.Authenticate(SaveGame);

		AnalyticsEvents.TelratraLevelLoaded("MainMenu");

		var CachedDeviceUID = DeviceUID.GetCachedDeviceUID();
		// Crash reports get the cached device ID only when the device has not opted out.
		if (!CachedDeviceUID.OptedOut)
		{
			CrashHandler.Instance.SetUserInformation(null, CachedDeviceUID.ID);
		}
        
		MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Menu;

		NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationChanged, "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance);
		// Sets the buttons for the current login state right away; the observer registered above
		// handles later changes.
		UpdateSigninButtonState();

		if (TelratraSaveManager.Instance.CheckForSigninError())
		{
			// error in identity provider signin
			var flow = new FacebookSigninErrorFlow(SaveGame, false, MessageQueue.GameMessages);
			flow.StartFlow();
		}

		// Deferred through RunLater with zero delay instead of being called directly from Start.
		ThreadingUtil.Instance.RunLater(CheckPushManager, 0);

		if (IAP.IsUnconsumedPurchasesInitialized)
		{
			ConsumeUnconsumedPurchases();
		}
		else
		{
			// Declared as null first so the lambda can refer to itself, unsubscribe after its
			// first call, and so consume the purchases only once.
			EventHandler<EventArgs> HandleUnconsumedPurchasesInitialized = null;
			HandleUnconsumedPurchasesInitialized = (sender, e) =>
			{
				ConsumeUnconsumedPurchases();
				IAP.UnconsumedPurchasesInitialized -= HandleUnconsumedPurchasesInitialized;
			};
			IAP.UnconsumedPurchasesInitialized += HandleUnconsumedPurchasesInitialized;
		}

		// Startup checks for Team, now that getting a purchase done takes over the screen.
		if (SaveGame.GameData.PlayerTeamIdentifier < 0)
		{
			// With a negative team identifier, the nearest team is loaded through RunLater.
			ThreadingUtil.Instance.RunLater(Team.LoadNearestTeam());
		}

		// Settles a game that is still flagged as in progress, which may count a loss and queue a
		// dialog.
		ResolveGameInProgress();

		// Check for new in-app item.
		if (SaveGame.PreferencesData.PlayedTutorial && !SaveGame.Prefs.GetHasSeenTutorial("ShopTutorialDialog"))
		{
			// When this dialog completes, the store opens on the first item of the bundle list, so
			// that list must not be empty.
			MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("ShopTutorialDialog"), delegate
			{
					Hud.ActiveHud.OpenStore(Belvaren.Instance.Store.GetItems("bundle")[0], "ShopTutorialDialog");	
			}
			);
		}

        // Versus mode stays disabled until the tutorial has been played and the powerups tutorial
        // has been seen.
        VersusModeButton.Disabled = !SaveGame.PreferencesData.PlayedTutorial || !SaveGame.Prefs.GetHasSeenTutorial("UsePowerupsTutorialDialog");

		AnalyticsEvents.TelratraMainMenuShown();
		CheckForTeamPlayUnlocked();

		// Check registration, if needed.
		if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.NeedsRegistration)
		{
			// The player ID is copied into the save only when the login reports no error and
			// yields an existing player.
			SaveGame.TeamPlay.Login(delegate(Rebar.Sauron.TeamPlay.Error error)
			{
				if ((error == null) && (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer))
				{
					SaveGame.GameData.TeamPlay.PlayerID = SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
				}
			});
		}

		FacebookRequestHandler.FetchAppRequests();
	}

	protected override void Awake()
	{
		base.Awake();

		// Hopefully this is in a good place for prompting for a review.
		if (RatingsPromptManager.Instance != null)
		{
			// Runs in Awake, before Start, and only when a ratings prompt manager exists.
			RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
		}
	}

	/// <summary>
	/// Called either at once from Start or from the one-shot initialization handler, so the check
	/// runs once per menu load.
	/// </summary>
	void ConsumeUnconsumedPurchases()
	{
		ThreadingUtil.Instance.RunLater(() =>
		{
			LostIAPConsumer.CheckForUnconsumedInAppPurchases(SaveGame, Belvaren.Instance);
		},
			0.1f); // this accounts for a race condition in the Belvaren (there's no notification that the store loaded even when there are no IAPs)
	}

	void CheckPushManager()
	{
		// A pending push action is consumed and passed to the advertising system; actions it does
		// not recognize are only logged.
		if (PushManager.Instance != null && PushManager.Instance.HasRemoteNotifications())
		{
			string pushMessage = PushManager.Instance.ConsumeRemoteNotificationAndGetAction();
			if (!string.IsNullOrEmpty(pushMessage))
			{
				if (!AdvertisingEvents.Instance.ActivateAdvertisingAction(PushManager.Instance, pushMessage))
				{
					Debug.Log("Unknown push notification action: " + pushMessage);
				}
			}
		}
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		AdvertisingEvents.Instance.AppAction -= HandleAdvertisingAction;
	}

	void HandleAdvertisingAction(System.Object sender, AdvertisingEvents.AdvertisingAppEventArgs e)
	{
		// Only the inbox action type is handled here; the inbox opens with the AdvertisingAction
		// source tag.
		if (e.ActionType == "inbox")
		{
			InboxDisplayer.OpenInbox("AdvertisingAction");
			e.Handled = true;
		}
	}

	void FacebookAuthenticationChanged(Notification note)
	{
		FacebookRequestHandler.FetchAppRequests();

		UpdateSigninButtonState();

		// After a Facebook login succeeds, team play logs in behind a wait dialog and stores the
		// player ID if the player already exists.
		if (IdentityProviderFacebook.Instance.Authenticated)
		{
			SaveGame.TeamPlay.LoginWithWaitDialog(() =>
			{
				if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
				{
					SaveGame.GameData.TeamPlay.PlayerID = SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
				}
			});
		}
	}

	void UpdateSigninButtonState()
	{
		bool working = false;
		bool signin = false;
		// Authenticated counts as signed in and loads the profile picture. NotAuthenticated still
		// counts as signed in when the save has an identity ID. Any other state is treated as in
		// progress and disables both buttons.
		switch (IdentityProviderFacebook.Instance.AuthenticationState)
		{
		case IdentityProvider.State.Authenticated:
			// Fetch Facebook image and update UI field
			signin = true;
			// The default image shows until the picture arrives; the callback checks that the
			// renderer still exists in case the menu was destroyed before then.
			FacebookProfileDisplayer.sprite = DefaultProfileImage;
			FacebookProfilePicture.GetPicture(delegate(Sprite sprite)
				{
					if (FacebookProfileDisplayer && sprite != null)
					{
						FacebookProfileDisplayer.sprite = sprite;
					}
				});
			break;
		case IdentityProvider.State.NotAuthenticated:
			signin = (SaveGame.Identity.ID != null) ? true : false;
			break;
		default:
			working = true;
			break;
		}

		SignInButton.gameObject.SetActive(!signin);
		SwitchAccountButton.gameObject.SetActive(signin);

		if (TeamPlaySession.Disabled)
		{
			TeamPlayButton.gameObject.SetActive(false);
			TeamPlayWarningButton.gameObject.SetActive(false);
		}
		else
		{
			TeamPlayButton.gameObject.SetActive(SaveGame.GameData.TeamPlay.UnlockedTeamPlay);
			// The warning button shows exactly when the team play button is not active and
			// enabled, for example before team play is unlocked.
			TeamPlayWarningButton.gameObject.SetActive(!TeamPlayButton.isActiveAndEnabled);
		}
		SignInButton.Disabled = working;
		SwitchAccountButton.Disabled = working;
	}

	/// <summary>
	/// Clears the in-progress flag whenever it is set. The loss is applied only for a series
	/// outside the regular season, and only if the previous session did not crash.
	/// </summary>
	void ResolveGameInProgress()
	{
		SeriesData data = SaveGame.GameData.Season.CurrentSeries;

		if (data.GameInProgress == true)
		{
			// The game is not in progress.
			data.GameInProgress = false;

			// If a crash happening in a game series, we do not want to give the losing treatment to the player. (Happens mostly during development.)
			if (CrashHandler.Instance.AppCrashed == false)
			{
				// If this was the playoffs, quit by losing.
				if (Season.IsRegularSeason(SaveGame.GameData.Season.SeriesNumber) == false)
				{
					// Perform the Actions of Losing "quitGame()"
					data.Losses += 1;
					// Float division is used here: in a 7-game series a fourth loss gives 4/7 ≈
					// 0.57, which is over half, so the season is lost, while a third loss gives
					// 3/7 ≈ 0.43 and the season continues.
					float maxSeriesGames = (float)SeasonManager.SeriesLengthForSeriesIndex(SaveGame.GameData.Season.SeriesNumber);
					float seriesPercentLost = (float)data.Losses / maxSeriesGames;
					if (seriesPercentLost > 0.5f)
					{
						SaveGame.GameData.Season.LoseSeason(SaveGame);
					}
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("You quit during the middle of your previous game, so you lost.", "Game Result", "OK", null));
				}
			}
		}
	}

    public void GotoCareer()
    {
		AnalyticsEvents.TelratraButtonPressed("play");

		// A player with a negative team identifier, or who has not played the tutorial, goes to
		// the locker room instead of the ladder.
		if (SaveGame.GameData.PlayerTeamIdentifier < 0 || !SaveGame.PreferencesData.PlayedTutorial)
		{
			GoToLockerRoomSceneNoAnalytics();
		}
		else
		{
			GotoLadderScene();
		}
    }

	void GotoLadderScene()
	{
		SceneLoadHelper.LoadWithBusyIndicator("LadderScene", "LadderSceneLoaded", SaveGame);
	}

	void GoToLockerRoomSceneNoAnalytics()
	{
		SceneLoadHelper.LoadWithBusyIndicator("LockerRoomScene", "LockerRoomSceneLoaded", SaveGame);
	}

	public void GotoLockerRoomScene()
	{
		// Loads the same scene as GoToLockerRoomSceneNoAnalytics, but records the button press
		// first.
		AnalyticsEvents.TelratraButtonPressed("lockerRoom");
		SceneLoadHelper.LoadWithBusyIndicator("LockerRoomScene", "LockerRoomSceneLoaded", SaveGame);
	}

	public void GotoVersusScreen()
	{
		bool awayUniformsDownloaded = RemoteResourceDownloader.Instance.AreResourcesDownloaded(SceneClassificationInfo.Classifications.AwayUniforms);

		// Build a closure so that we can user it on multiple code paths
		Action ShowDownloadDialog = () =>
		{
			// If LoadResources returns a dialog, it is inserted at the front of the queue. Only a
			// Dismissed result continues, and it disables input and loads the scene after 0.25
			// seconds. A null dialog loads the scene at once.
			IQueueableMessage downloadDialog = RemoteResourceDownloader.Instance.LoadResources(SceneClassificationInfo.Classifications.AwayUniforms);
			if (downloadDialog != null)
			{
				MessageQueue.GameMessages.InsertMessage(0, downloadDialog, (downloadResult) =>
					{
						if (downloadResult.Result == Dialog.Result.Dismissed)
						{
							MixedUIUtil.InputEnabled = false;
							ThreadingUtil.Instance.RunLater(GotoVersusScreenAfterLoadingResources, 0.25f);
						}
					});
			}
			else
			{
				GotoVersusScreenAfterLoadingResources();
			}
		};

		// When the resources are already downloaded the closure runs directly; otherwise the
		// player must answer Yes to the prompt first.
		if (awayUniformsDownloaded)
		{
			ShowDownloadDialog();
		}
		else
		{
			string downloadReqMessage = "A download is required to play versus mode.";
			string downloadReqTitle = "Download Required";
			string downloadReqYes = "Get It";
			string downloadReqNo = "Cancel";

			MessageQueue.GameMessages.QueueMessage(new DialogMessage(downloadReqMessage, downloadReqTitle, downloadReqYes, downloadReqNo), result =>
			{
				if (result.Result == Dialog.Result.Yes)
				{
					ShowDownloadDialog();
				}
			});
		}
	}
    private void GotoVersusScreenAfterLoadingResources()
    {
		SceneLoadHelper.LoadWithBusyIndicator("VersusScreen", "VersusSceneLoaded", SaveGame);
    }

    public void ViewGameServices()
    {
        // The created menu needs this controller assigned so that its buttons can call Quests,
        // Achievements and Leaderboards.
        if (GameServices.IsLoggedIn())
        {
            GameObject GameServicesMenuInstance = (GameObject)Instantiate(GameServicePrefab);
            GameServicesMenuInstance.transform.SetParent(GameServicesParent.transform);
            
            // Need a reference to the controller, to open the other menus (quests, achievements, & leaderboards)
            GameServicesMenuInstance.GetComponent<GameServicesMenu>().Controller = this;
        }
        else
        {
            GameServices.PromptLogin("view leaderboards, quests, and achievements");
        }
    }

    /// <summary>
    /// Each of these game service views opens only when the player is logged in; otherwise a login
    /// prompt is shown with a matching reason.
    /// </summary>
    public void Achievements()
    {
        if (GameServices.IsLoggedIn())
        {
            AchievementsManager.ShowAchievements();
        }
        else
        {
            GameServices.PromptLogin("view achievements");
        }
    }

    public void Quests()
    {
        if (GameServices.IsLoggedIn())
        {
            QuestsManager.ShowQuests();
        }
        else
        {
            GameServices.PromptLogin("view quests");
        }
    }

    public void Leaderboards()
    {
        if (GameServices.IsLoggedIn())
        {
            LeaderboardsManager.ShowLeaderboards();
        }
        else
        {
            GameServices.PromptLogin("view leaderboards");
        }
    }
    
    public void FacebookSignIn()
    {
		FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, MessageQueue.GameMessages, FacebookSigninFlow.Style.Normal);
    }
    
    public void DailySmash()
    {
        // Only one play per period is allowed by CanPlay; otherwise an information dialog is
        // queued and no scene loads.
        if (!this.SaveGame.GameData.DailySmash.CanPlay)
        {
            MessageQueue.GameMessages.QueueMessage(new DialogMessage("You've already played today! Check back tomorrow for more prizes!", "Daily Smash!", "OK", null));
            return;
        }

		IceBlockSmashGame game = new IceBlockSmashGame(SaveGame);

		// The game scene receives the prepared game instance under the GameInstance key.
		var extraArgs = new Dictionary<string, object>();
		extraArgs["GameInstance"] = game;

		SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", SaveGame, extraArgs);
	}

	public void GotoTeamPlay()
	{
		// Locked team play only shows a foreshadowing dialog. When unlocked, a player who needs
		// registration logs in first and moves on unless still unregistered afterwards.
		if( SaveGame.GameData.TeamPlay.UnlockedTeamPlay )
		{
			if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.NeedsRegistration)
			{
				SaveGame.TeamPlay.LoginWithWaitDialog(() =>
				{
					if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer)
					{
						SaveGame.GameData.TeamPlay.PlayerID = SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
					}
					if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.NeedsRegistration)
	        		{
						TournamentRegistrationSceneController.GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame);
		            }
	    			// else, failed login
				});
			}
			else
			{
				TournamentRegistrationSceneController.GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame);
            }
		}
		else
		{
			// You haven't unlocked team play shame on you.
			MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("teamplayForeshadow_coach_0"));
		}
	}

	/// <summary>
	/// Back closes the topmost thing first: the ratings prompt, then open settings, and otherwise
	/// calls Exit.
	/// </summary>
	public override void NavigateBack()
	{
		RatingsPromptController ratingsPrompt = FindObjectOfType<RatingsPromptController>();
		if (ratingsPrompt)
		{
			ratingsPrompt.BackButtonPressed();
		}
		else if (SettingsDisplayer.IsOpen)
		{
			SettingsDisplayer.Close();
		}
		else
		{
			Exit();
		}
	}

	void Exit()
	{
		if (MessageQueue.ActiveQueue != null)
		{
			// Don't b if dialogs are being shown, because then the player gets confused about only getting out of *some* dialogs.
			return;
		}

		// Calls background on a Java helper through Unity's Android bridge, passing the current
		// activity; these classes exist only on Android.
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject unityRoot = new AndroidJavaObject("com.valdarel.unityjavabridge.ActivityUtils", unityActivity);
		unityRoot.Call("background");
	}
	
	/// <summary>
	/// Closes settings when the inbox opens. InboxOpener.OpenInbox sends this through SendMessage,
	/// which reaches components on the same GameObject.
	/// </summary>
	void InboxOpened()
	{
		SettingsDisplayer.Close();
	}
	
	void CheckForTeamPlayUnlocked()
	{
		// Runs once, because hint three is set below. The unlock is saved and broadcast
		// immediately, although the dialog callback runs later. Analytics records the unlock on
		// any result, but only Yes goes on to tournament registration.
		if (!SaveGame.PreferencesData.ViewedTeamPlayHintThree)
		{
			if (!SaveGame.GameData.TeamPlay.UnlockedTeamPlay && TeamPlay.CanPlayTeamPlay(SaveGame))
			{
				MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("teamplayForeshadow_coach_3"),
					result => {
						// move to tournament registration level
						AnalyticsEvents.UnlockedTeamPlay();
                        
						if (result.Result == Dialog.Result.Yes)
						{
							TournamentRegistrationSceneController.GoToTournamentTutorialSceneOrHomeSceneAsAppropriate(SaveGame);
						}
				});
				SaveGame.GameData.TeamPlay.UnlockedTeamPlay = true;
				NotificationCenter.DefaultCenter.PostNotification("TeamPlayUnlocked", null);
	
				SaveGame.PreferencesData.ViewedTeamPlayHintOne = true;
				SaveGame.PreferencesData.ViewedTeamPlayHintTwo = true;
				SaveGame.PreferencesData.ViewedTeamPlayHintThree = true;
			}
		}
	}
}
