using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.iOS;
using Prime31;
using Rebar;
using Rebar.Analytics;
using Rebar.Util;
using Rebar.Saving;

/// <summary>
/// Game-specific save policy: conflict detection, version gating, play-time bookkeeping and Tapjoy
/// offer currency.
/// </summary>
public class TelratraSaveManager : SaveManager<MainData, SaveGame>
{
    private const int TelratraCurrentAppVersion = 10600;
    private const int TelratraCurrentMinAppVersion = 10600; // oldest compatible save version

    public static new TelratraSaveManager Instance { get { return (TelratraSaveManager)SaveManager<MainData, SaveGame>.Instance; } }
    /// <summary>
    /// A negative value marks "not yet received"; SetTapjoyCurrencyInGame ignores it so a save is
    /// never given a bogus offer total.
    /// </summary>
    private static SecureValue currentTapjoyValue = -1; // begins invalid until we load it.

    public const string ConflictSceneWillDisplayNotification = "SaveManagerConflictSceneWillDisplay";

    /// <summary>The app version and build that the version screen shows.</summary>
    public const string TelratraVersionNumberKeyCast = BuildInfo.VersionNumber;
    public const int TelratraBuildNumberKeyCast = BuildInfo.BuildNumber;

    private const string CognitoPoolID = "YOUR_COGNITO_POOL_ID";

    /// <summary>
    /// Saves through Cognito, or to a local file when useLocalFile is set; SaveManager also falls
    /// back to the local file where Cognito is unsupported.
    /// </summary>
    public TelratraSaveManager(bool useLocalFile)
        : base(useLocalFile ? (SaveBacking)new LocalFileSaveBacking() : new Cognito.CognitoPlatformPluginSaveBacking(CognitoPoolID),
               TelratraCurrentAppVersion, TelratraCurrentMinAppVersion)
    {
        Metadata.DeviceNameAtLaunch = SystemInfo.deviceName;
        Aragog.Instance.OnResume += HandleOnResume;
        IdentityProvider = Rebar.Saving.IdentityProviderFacebook.Instance;
    }
    
    public void UpdateTapjoyCurrency(string currencyName, int newTotalCurrency)
    {
        currentTapjoyValue = newTotalCurrency;
        // Applied immediately when a game is loaded; otherwise the value waits for the next create
        // or load.
        SetTapjoyCurrencyInGame(this.CurrentSaveGame);
    }

    public int TapjoyCurrency {
        get { return currentTapjoyValue; } 
    }

    // ----- Helper Methods
    private static void SetTapjoyCurrencyInGame(SaveGame game)
    {
        if(game != null &&
           (int)currentTapjoyValue >= 0)
        {
            game.Currency.Premium.UpdateTotalAwardedFromOffers(currentTapjoyValue);
        }
    }

    // ----- Save Game Create And Load -----

    /// <summary>
    /// Called when InitializeAndLoadSaveData determines there is no existing data and a new save game needs to be created.
    /// </summary>
    protected override SaveGame CreateNewSaveGame()
    {
        GameData initGame = new GameData();
        PreferencesData prefs = new PreferencesData();
        // A new save gets the current Tapjoy total too, so offer currency earned before the save
        // existed is not lost.
        SaveGame newSaveGame = new SaveGame(initGame, prefs, new IdentityData(), new MergedTransactionData());

        SetTapjoyCurrencyInGame(newSaveGame);

		//No data to move for new player, but we need the nearest team to be localized
		ThreadingUtil.Instance.RunLater(Team.LoadNearestTeam (), 0.0f);
        return newSaveGame;
    }	

    protected override void DataDidReload()
    {
        // this scene re-fires all of the scene loading logic for the core game scenes.
        // It's a bit hackish since our scene management is non-standard.
        SceneManager.LoadScene("MainMenu");
    }

    protected override void DidLoadGame()
    {
        SetTapjoyCurrencyInGame(this.CurrentSaveGame);
    }

    // ----- Pause / Resume -----
    private void HandleOnResume()
    {
        if (this.CurrentSaveGame != null)
        {
            this.CurrentSaveGame.GameTimer.Resume();
            
            // need to have accurate analytics data when we come back into the game.
            AnalyticsVariables.SetGame_timeBecauseGameplay((int)this.CurrentSaveGame.GameTimer.Value);
        }
    }

    protected override void WillSaveForPause()
    {
        if (this.CurrentSaveGame != null)
        {
            this.CurrentSaveGame.GameTimer.Pause();
            
            // Increment session count ONLY on pausing the game
            this.CurrentSaveGame.Stats.Data.SessionCount++;
            
            // need to have accurate analytics data to run pushes and notifications
            AnalyticsVariables.SetGame_timeBecauseGameplay((int)this.CurrentSaveGame.GameTimer.Value);
		}
    }
    
    // ----- Message Handling -----
    
    protected override void DisplayMessage(Message message, params object[] formatArguments)
    {   
        MessageQueue.SystemMessages.QueueMessage(new DialogMessage(GetMessage(message, formatArguments), 
                                                      GetMessageTitle(message, formatArguments), 
                                                      "OK"));
    }

    // ----- Diff / Merge Conflict Resolution -----

    protected override bool ConflictResolutionRequiresUserAction(MainData local, MainData remote)
    {
        // Only differences in GameData prompt the user; other sections are left to the merge.
        return local.GameData.DiffersFrom(remote.GameData);
    }

    protected override void PresentConflictToUser(MainData local, MainData remote, string resolutionKey)
    {
        NotificationCenter.DefaultCenter.PostNotification(TelratraSaveManager.ConflictSceneWillDisplayNotification, this);
        // Both versions and the resolution key are handed to the conflict scene before it loads,
        // for it to read on load.
        SceneLoadHelper.RunOnLoad ("ConflictSceneLoaded", (SaveGame)null, new Dictionary<string, object>() {
                { "LocalMainData"        , local          },
                { "RemoteMainData"       , remote         },
                { "resolveKey"           , resolutionKey} });
		SceneManager.LoadScene("ConflictScene");
    }

    protected override void ReportIncompatibleVersion(Message message, params object[] formatArguments)
    {
        MessageQueue.SystemMessages.QueueMessage(new DialogMessage(GetMessage(message, formatArguments),
                                                GetMessageTitle(message, formatArguments),
                                                "OK"),
                              (r) => {
             AppStoreExtensions.OpenStore(ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store);
        });
		//Create and run a fail-safe callback
		MessageQueue.SystemMessages.QueueMessage(new DialogMessage("Please Upgrade to Continue.",
			"Unsafe to Load Data", "Quit"),
			(r) => {
			Application.Quit(); 
		});
    }

    protected override void MightSaveData()
    {
        // Flushes running play time into the preferences so the save written next includes it.
        CurrentSaveGame.GameTimer.Update();
    }

    protected override bool IsNonmergeableDataTrivial(MainData data)
    {
        return !data.GameData.HasNontrivialData();
    }

    /// <summary>
    /// A downloaded game replaces the current one only when its GameData differs.
    /// </summary>
    protected override bool ShouldReplaceCurrentGameWithGame(SaveGame currentGame, SaveGame newGame)
    {
        return newGame.GameData.DiffersFrom(currentGame.GameData);
    }
    
    protected override MainData CreateDataFromSaveGame(SaveGame game, Metadata metadata)
    {
        return new MainData(game, metadata);
    }
    
    protected override SaveGame CreateSaveGameFromData(MainData data)
    {
        return new SaveGame(data);
    }

    #region SaveManager overrides

    // keys for validating data
    static readonly byte[][] forbiddenHashes = new byte[][] { new byte[] {0xF9, 0xE0, 0x71, 0x47, 0x65, 0x2f, 0x36, 0x4d, 0xe6, 0xa7, 0xcd, 0x8a, 0x0e, 0xe4, 0x07, 0xd6} };

    protected override byte[][] ForbiddenHashes { get { return forbiddenHashes; } }
    #endregion
}
