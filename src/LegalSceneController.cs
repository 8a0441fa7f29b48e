/*
 * Shows the legal screen and then picks the next scene. It turns off the initialization script's
 * own startup and calls Initialize itself after the first frame, and again after a one-second
 * wait. It then polls the save and the Facebook sign-in state each frame. Players without the
 * tutorial done, or with no playable daily smash, go to the main menu. Otherwise the daily smash
 * game starts once sign-in settles without error, or after a ten-second timeout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class LegalSceneController : MonoBehaviour
{
    const float MaxFacebookWaitTime = 10;

    public TelratraInitializationScript InitializationScript;
	
    void Awake ()
	{
        // Turns off the script's own startup so that this controller decides when Initialize runs.
        InitializationScript.InitializeOnAwake = false;

        StartCoroutine(GotoNextScene());
	}

    void Start()
    {
        // Yields one frame so the legal screen renders before initialization begins.
        StartCoroutine(StartInitializationAfterDisplayingAFrame());
    }

    /// <summary>
    /// Coroutine that waits until next frame is rendered before calling <see cref="TelratraInitializationScript.Initialize"/>.
    /// </summary>
    /// <returns>IEnumerator.</returns>
    IEnumerator StartInitializationAfterDisplayingAFrame()
    {
        yield return null;
        if (InitializationScript)
        {
            InitializationScript.Initialize();
        }

        AnalyticsEvents.TelratraLegalScreenShown();
    }

    IEnumerator GotoNextScene()
    {
        // small delay while renderin or breathing or something! ;)
        yield return new WaitForSeconds(1f);

        if (InitializationScript)
        {
            InitializationScript.Initialize();
        }
    
        // Only the restoring, signing-in and signing-out states count toward the
        // MaxFacebookWaitTime limit of 10 seconds. Any state not listed below keeps polling with
        // no timeout.
        float startWaitTime = Time.time;
        bool goneToNextScene = false;
        while (!goneToNextScene)
        {
            SaveGame saveGame = TelratraSaveManager.Instance.CurrentSaveGame;
            DailySmashData smashData = saveGame.GameData.DailySmash;
            if (!saveGame.PreferencesData.PlayedTutorial || Belvaren.Instance.DailySmash == null || !smashData.CanPlay)
            {
                GotoMainScene();
                goneToNextScene = true;
            }
            else if (Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState
                == Rebar.Saving.IdentityProvider.State.NotAuthenticated
                || Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState
                == Rebar.Saving.IdentityProvider.State.PreviouslyAuthenticated
                || Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState
                == Rebar.Saving.IdentityProvider.State.Authenticated)
            {//Facebook has been initialized at this point and has settled on a state
                // A settled state with a sign-in error goes to the main menu instead of the daily
                // smash.
                if (TelratraSaveManager.Instance.CheckForSigninError())
                {
                    GotoMainScene();
                }
                else
                {
                    GotoDailySmash(saveGame);
                }
                goneToNextScene = true;
            }
            else if (Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState
                == Rebar.Saving.IdentityProvider.State.RestoringSession
                || Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState
                == Rebar.Saving.IdentityProvider.State.SigningIn
                || Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState
                == Rebar.Saving.IdentityProvider.State.SigningOut)
            {
                if (Time.time - startWaitTime > MaxFacebookWaitTime)
                {
                    Debug.LogWarning("Timed out waiting for Facebook to finish "
                        + Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState);
                    GotoDailySmash(saveGame);
                    goneToNextScene = true;
                }
            }
            if (!goneToNextScene)
            {
                yield return null;
            }
        }
    }

    void GotoMainScene()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Loads the game scene with a new IceBlockSmashGame as GameInstance and without a busy
    /// indicator.
    /// </summary>
    void GotoDailySmash(SaveGame saveGame)
    {
        IceBlockSmashGame game = new IceBlockSmashGame(saveGame, false);
        var parameters = new System.Collections.Generic.Dictionary<string, object>();
        parameters["GameInstance"] = game;
        SceneLoadHelper.LoadWithOutBusyIndicator(
            "GameScene",
            "GameSceneLoaded",
            saveGame,
            parameters
            );
    }
}
