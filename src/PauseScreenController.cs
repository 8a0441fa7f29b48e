/*
 * Shows and hides a pause screen prefab during a game, loading it on first use and announcing each
 * pause and resume with a PauseGame notification that carries a bool. Between the period-started
 * and period-finished notifications it also listens to Aragog.Instance.OnPause and shows the pause
 * screen when that fires. Whether pausing is allowed follows the pause button's active state,
 * which is hidden in tutorials and while the screen is up.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class PauseScreenController : MonoBehaviour
{
    public const string PauseGameNotification = "PauseGame";
    public const string PauseGameStateKey = "PauseGameState";

    public GameSceneAdditions Additions;
    public GameObject PauseButton;

    private PauseScreen PauseScreen;

    private void Start()
    {
        if(Additions.Controller.Type == GameType.Tutorial)
        {
            PauseButton.SetActive(false);
        }

        // The OnPause handler is attached only while a period runs, so that event outside a period
        // does not open the pause screen.
        NotificationCenter.DefaultCenter.AddObserver(PeriodStarted, "GameEventPeriodStarted", null, false);
        NotificationCenter.DefaultCenter.AddObserver(PeriodEnded, "GameEventPeriodFinished", null, false);
    }

    private void ApplicationBackgrounded()
    {
        ShowPauseScreen();
    }

    private void PeriodStarted(Notification note)
    {
        Aragog.Instance.OnPause += ApplicationBackgrounded;
    }

    private void PeriodEnded(Notification note)
    {
        Aragog.Instance.OnPause -= ApplicationBackgrounded;
    }

    public bool IsPauseScreenShowing
    {
        get
        {
            // Uses Unity's object truthiness, so a destroyed pause screen counts as not showing.
            return PauseScreen && PauseScreen.gameObject.activeSelf;
        }
    }

    //returns whether the pause screen can be shown, or is already showing
    public bool CanShowPauseScreen
    {
        get
        {
            return IsPauseScreenShowing || PauseButton.activeSelf;
        }
    }

    public void ShowPauseScreen()
    {
        // The first call only starts an asynchronous load and returns. The callback instantiates
        // the prefab, parents it inactive under UiRoot and calls ShowPauseScreen again, which then
        // takes the activation branch. Only Season and Versus have a prefab name.
        if(!PauseScreen)
        {
            string screenName;
            if(Additions.Controller.Type == GameType.Season)
                screenName = "SeasonGamePauseScreen";
            else if(Additions.Controller.Type == GameType.Versus)
                screenName = "VersusGamePauseScreen";
            else
            {
                Debug.LogError("Unsupported game type for pausing: " + Additions.Controller.Type);
                return;
            }

            //load the pause screen
            PrefabLoader.Load( screenName, (GameObject go) =>
            {
                go = Instantiate(go);
                // If two loads were started before either finished, the later copy is discarded.
                if(PauseScreen != null)
                {
                    Debug.LogWarning("Loaded pause screen twice.");
                    Destroy(go);
                }
                else
                {
                    PauseScreen = go.GetComponent<PauseScreen>();
                    PauseScreen.transform.SetParent(Additions.Controller.UiRoot);
                    PauseScreen.PauseController = this;
                    PauseScreen.gameObject.SetActive(false);

                    ShowPauseScreen();
                }
            }, false);
            return;
        }

        if(!PauseScreen.gameObject.activeSelf)
        {
            Additions.Controller.ShowOverlay();
            PauseButton.SetActive(false);
            PauseScreen.gameObject.SetActive(true);

            //post a notification thta the game is about to be paused
            NotificationCenter.DefaultCenter.PostNotification(PauseGameNotification, null, new Dictionary<string, object> { { PauseGameStateKey, true } });

            this.PauseScreen.SetDialogValues(this.Additions.Controller);
        }
    }

    public void HidePauseScreen()
    {
        if(PauseScreen && PauseScreen.gameObject.activeSelf)
        {
            Additions.Controller.HideOverlay();
            // If this destroys the object, the truthiness checks here and in ShowPauseScreen treat
            // it as gone, and the next show loads a fresh copy.
            MemoryOptimizer.DeleteOrDisableObject( PauseScreen.gameObject );
            PauseButton.SetActive(true);

            //post a notification that the game is about to be resumed
            NotificationCenter.DefaultCenter.PostNotification(PauseGameNotification, null, new Dictionary<string, object> { { PauseGameStateKey, false } });
        }
    }

    public void TogglePaused()
    {
        if(IsPauseScreenShowing)
        {
            HidePauseScreen();
        }
        else if(CanShowPauseScreen)
        {
            ShowPauseScreen();
        }
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        // Removing a handler that was never added does nothing on a C# event, so this works
        // whether or not a period was running.
        Aragog.Instance.OnPause -= ApplicationBackgrounded;
    }

    private delegate int GetScore(int period, bool cumulative);
}
