/*
 * Performs app startup. It reads the log and analytics-echo settings from PlayerPrefs and
 * initializes the game's subsystems and save manager. It then fixes the frame rate at 60 with
 * vSync on every vertical blank, sets up sales from the current save game and configures ads.
 */
using Rebar;
using Rebar.Analytics;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;


public class TelratraInitializationScript : InitializationScript
{
    public const int TargetFrameRate = 60;

    private void DoInitialization() 
    {
        // Missing PlayerPrefs keys read as 0, so by default the log level is value 0 and echoing
        // is off.
        Sauron.DebugMessageLevel = (Sauron.LogLevel)PlayerPrefs.GetInt("SauronLogLevel");

        Rebar.Analytics.AnalyticsLog.EchoMessagesToConsole = PlayerPrefs.GetInt("EchoAnalyticsLogging") != 0;

        TimeUtil.NeedAccurateTime();

        DesignConsoleToggler.Initialize();
        Belvaren.Initialize();
        GameServicesBannerDisplayer.Initialize();
        RatingsPromptManager.Initialize();
        RatingsPromptManager.dialogPrefabName = "Ratings Prompt";

        // initialize save manager
        new TelratraSaveManager(false);

        HapticController.Instance.Initialize();
        Application.targetFrameRate = TargetFrameRate;
        QualitySettings.vSyncCount = 1;

        Belvaren.Instance.PromoCodes.SetupSales(TelratraSaveManager.Instance.CurrentSaveGame);

        SmartAdManager.InitSmartAdManager();

        AdColony.Configure ("", "YOUR_ADCOLONY_APP_ID", "YOUR_ADCOLONY_ZONE_ID");
    }
}
