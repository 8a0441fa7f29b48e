/*
 * Decides when to show the in-game ratings prompt and records the player's answer in PlayerPrefs
 * so the prompt is not shown again. The prompt is shown only when the remote config allows it,
 * when it has not been turned off for this version or for good, and when more than 20 minutes of
 * total session time have passed since it was last shown. Answers come back either as a
 * colon-separated message through NativeCodeComplete or as an integer code through
 * UnityDialogResponse. Both paths end in DisallowPopupInThisVersion or DisallowPopupForever.
 */
using UnityEngine;
using System.Collections.Generic;

using Rebar;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Sauron{
public class RatingsPromptManager {

    /// <summary>
    /// These are the integer codes UnityDialogResponse casts and switches on, so their values must
    /// stay fixed.
    /// </summary>
    public enum RatingsPromptResults
    {
        OpenStore = 0,
        RateLater = 1,
        NeverRate = 2,
        DoNotRateForThisVersion = 3
    }

    /// <summary>The in-game prompt's answers, as the response codes UnityDialogResponse takes.</summary>
    public enum Result
    {
        Like = (int)RatingsPromptResults.OpenStore,
        Later = (int)RatingsPromptResults.RateLater,
        Dislike = (int)RatingsPromptResults.NeverRate,
        Decline = (int)RatingsPromptResults.DoNotRateForThisVersion
    }
	
	public static RatingsPromptManager Instance { get; private set; }
	
	private const string lastPromptedTimeKey = "RatingsPromptManager:lastPromptedTime";
	private const string lastRatedVersionKey = "RatingsPromptManager:lastRatedVersion";
	private const string dontShowAgainKey = "RatingsPromptManager:dontShowAgain";
	
	private const long requiredSessionMillis = 1200000; // 20 minutes
	private long lastSessionMillis;
	private bool popupCanBeShown;
	
	public static string dialogPrefabName = null;
	
	private RatingsPromptManager() {
		Instance = this;
		
		lastSessionMillis = PlayerPrefs.GetInt( lastPromptedTimeKey );
		// Checked once at startup, and afterwards only cleared by the Disallow methods.
		popupCanBeShown = CanShowPopupForThisVersion();
	}
	
	internal static void Initialize() {
		new RatingsPromptManager();
	}
	
    public void ShowRatingsPromptMessage(bool force = false)
    {
        // force skips every check, including the config switch and the 20-minute wait.
        if( force || ShouldShowRatingsPrompt() ) {
            ThreadingUtil.Instance.RunOnUnityMainThread(()=>{
                DoShowRatingsPrompt();
            });
        }
	}
	
	private bool ShouldShowRatingsPrompt() {
		bool ratingsEnabled = true;
        // With no config or no "app" section the prompt stays enabled. Once an "app" section
        // exists, only the string "true" under ratingsPromptEnabled enables it, and a missing key
        // counts as "false".
        Dictionary<string, object> config = Sauron.Instance == null ? null : Sauron.Instance.GetConfig(false);
        if (config != null) {
            config = config.GetChildDictionary("app");
            if (config != null) {
                ratingsEnabled = config.Get("ratingsPromptEnabled", "false").Equals( "true" );
            }
        }
		
		return ratingsEnabled && popupCanBeShown && SufficientSessionTimeElapsed();
    }
	
	private void DoShowRatingsPrompt() {
		// The time is recorded before the dialog opens, so the 20-minute wait restarts even if the
		// player never answers.
		lastSessionMillis = TimeUtil.AppTotalSessionTime;
		PlayerPrefs.SetInt( lastPromptedTimeKey, (int)lastSessionMillis );

        // dialogPrefabName must name a Resources asset before this runs.
        GameObject.Instantiate(Resources.Load( dialogPrefabName ));
	}
	
	private class RatingsPromptBehaviour : MonoBehaviour
    {
        private void Awake()
        {
            GameObject.DontDestroyOnLoad(gameObject);
        }
        public void NativeCodeComplete( string message ) {
            RatingsPromptManager.Instance.NativeCodeComplete( message );
        }
    }
	
	private MonoBehaviour behaviour;
    private void NativeCodeComplete( string message ) {
        if (behaviour != null) {
            GameObject.Destroy( behaviour.gameObject );
            behaviour = null;
        }

        // The message needs at least three colon-separated parts. For example "Like it:OK:x" opens
        // the store and blocks the prompt for good, "Like it:No:x" blocks it for this version
        // only, and any other second part after a positive button changes nothing. The third part
        // is only sent to analytics.
        string[] values = message.Split(':');
        string buttonClicked = values[0];
        string wantsToSendFeedback = values[1];
        string wantsToRateTheApp = values[2];

        AnalyticsEvents.RatePromptCompleted( buttonClicked, wantsToSendFeedback, wantsToRateTheApp );
        if( buttonClicked.Equals( "Love it!" ) || buttonClicked.Equals( "Like it" ) )
        {
            if( wantsToSendFeedback.Equals( "No" ) )
            {
                DisallowPopupInThisVersion();
            }
            else if( wantsToSendFeedback.Equals( "OK" ) )
            {
                AppStoreExtensions.OpenStore( ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store );
                DisallowPopupForever();
            }
        }
        else if( buttonClicked.Equals( "Not crazy about it" ) || buttonClicked.Equals( "Hate it" ) )
        {
            DisallowPopupForever();
        }
        else
        {
            DisallowPopupInThisVersion();
        }
    }

    public void UnityDialogResponse(int response)
    {
        if (behaviour != null) {
            GameObject.Destroy( behaviour.gameObject );
            behaviour = null;
        }
        // A response of 1 (RateLater) leaves the prompt allowed, so it can show again once another
        // 20 minutes of session time pass. Unknown codes are ignored.
        switch( (RatingsPromptResults)response )
        {
        case RatingsPromptResults.OpenStore:
            {
                AppStoreExtensions.OpenStore( ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store );
            }
            DisallowPopupForever();
            break;
        case RatingsPromptResults.RateLater:
            break;
        case RatingsPromptResults.NeverRate:
            DisallowPopupForever();
            break;
        case RatingsPromptResults.DoNotRateForThisVersion:
            DisallowPopupInThisVersion();
            break;
        default:
            break;
        }
    }
	
	private bool CanShowPopupForThisVersion() {
		if( PlayerPrefs.GetString( dontShowAgainKey ).Equals( "true" ) ) {
			return false;
		}

		string version = PlayerPrefs.GetString( lastRatedVersionKey );
		if( version == null )
		{
			return true;
		}
		
		string currentVersion = BuildInfo.VersionNumber;

		// Must match the version written in DisallowPopupInThisVersion.
		return !version.Equals( currentVersion );
	}
	
	private bool SufficientSessionTimeElapsed() {
		// The comparison is strict: if the last prompt was at 600000 ms, the prompt becomes
		// allowed again only from 1800001 ms.
		return TimeUtil.AppTotalSessionTime - lastSessionMillis > requiredSessionMillis;
	}

	private void DisallowPopupInThisVersion()
	{
		popupCanBeShown = false;
		PlayerPrefs.SetString( lastRatedVersionKey, BuildInfo.VersionNumber );
	}

	private void DisallowPopupForever()
	{
		// The version is also recorded, so this instance stops prompting even before the
		// dontShowAgain flag is read on a later launch.
		DisallowPopupInThisVersion();
		PlayerPrefs.SetString( dontShowAgainKey, "true" );
	}
}
}
