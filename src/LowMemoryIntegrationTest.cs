/*
 * Walks the UI through a scripted sequence of screens, forcing a garbage collection on each one to
 * mimic low memory. Update treats each entry in Actions as a state machine that advances one phase
 * per frame: force GC, press the optional button, wait for the prereq object to appear (or, with
 * "remove", to disappear), optionally wait two seconds, then move to the next entry. Every phase
 * is skipped while a level is loading, and the test passes after the last entry.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Analytics;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LowMemoryIntegrationTest : MonoBehaviour
{
    /// <summary>
    /// Index into Actions; the flags below record which phases of the current entry are done.
    /// </summary>
    private int CurrentIndex = 0;
    private bool hasSimulatedLowMemory = false;
    private bool hasPressedButton = false;
    private bool hasRetrievedPrereq = false;
    private bool scheduledWait = false;
    private bool hasWaited = false;

    public void Start()
    {
        IntegrationTestHelper.DontDestroyTestRunner();
        IntegrationTestHelper.DontDestroyTestObject("Tests");
        Analytics.SetAnalytics(new NullAnalytics());
        SceneManager.LoadScene("LoadingScene");
    }

    /// <summary>
    /// Wraps Unity's Application.isLoadingLevel, which is true while a scene load is in progress;
    /// each phase in Update requires it to be false.
    /// </summary>
    private bool IsLoadingLevel
    {
        get
        {
            return Application.isLoadingLevel;
        }
    }

    /// <summary>
    /// Entries are processed in order. "name" is used only in log messages, and "button" is found
    /// by object name and clicked. "prereq" is an object name to wait for; the presence of "remove"
    /// means waiting for it to vanish instead, and the presence of "timeout" adds the wait.
    /// </summary>
    private List<Dictionary<string, object>> Actions = new List<Dictionary<string, object>> {
        new Dictionary<string, object>
        {
            {"name", "LoadingScene"},      // Just switched to this screen
            {"prereq", "LegalScene"},      // Go to the next screen when this comes up
        },
        new Dictionary<string, object>
        {
            {"name", "LegalScene"},      
            {"prereq", "MainMenu"},      
        },
        new Dictionary<string, object>
        {
            {"name", "MainMenu"},     
            {"button", "button_settings"},       // Press this button
            {"prereq", "menu_settings(Clone)"}      // When this object comes up
        },
        new Dictionary<string, object>
        {
            {"name", "SettingsPopout"},     
            {"button", "button_settings"},       
            {"remove", true},
            {"prereq", "menu_settings(Clone)"}      
        },
        new Dictionary<string, object>
        {
            {"name", "MainMenu"},      
            {"button", "inbox_hitarea"},       
            {"prereq", "Inbox(Clone)"}      
        },
        new Dictionary<string, object>
        {
            {"name", "Inbox"},      
            {"button", "Close"},       
            {"remove", true},
            {"prereq", "Inbox(Clone)"}      
        },
        new Dictionary<string, object>
        {
            {"name", "MainMenu"},      
            {"button", "button_lockerroom"},       
            {"prereq", "CareerScene"}      
        },
        new Dictionary<string, object>
        {
            {"name", "CareerScene"},      
            {"button", "button_next"},      
            {"prereq", "LadderScene"}      
        },
        new Dictionary<string, object>
        {
            {"name", "LadderScene"},      
            {"button", "button_smash"},       
            {"prereq", "genericdialog_1button(Clone)"}      
        },
        new Dictionary<string, object>
        {
            {"name", "WinAllGamesPopup"},      
            {"button", "button_confirm"},       
            {"prereq", "vs_screen"}      
        },
        new Dictionary<string, object>
        {
            {"name", "VsScreen"},      
            {"button", "button_smash"},       
            {"prereq", "Overlay(Clone)"}      ,
            {"timeout", true} // Wait for 2 seconds on this one
        },
        new Dictionary<string, object>
        {
            {"name", "SeasonGamePeriodPowerUpScreen(Clone)"},      
            {"button", "button_next"},      
            {"remove", true},
            {"prereq", "Overlay(Clone)"}      
        },
        new Dictionary<string, object>
        {
            {"name", "Gameplay"},      
            {"button", "button_pause"},       
            {"prereq", "pausescreen"}      
        },
        new Dictionary<string, object>
        {
            {"name", "PauseScreen"},      
            {"button", "button_resume"},       
            {"remove", true},
            {"prereq", "pausescreen"}      
        },
    };

    private void Update()
    {
        // Setting this every frame keeps the tutorial from starting partway through the run (once the Legal scene has
        // made the save manager).
        if (TelratraSaveManager.Instance != null) TelratraSaveManager.Instance.CurrentSaveGame.Prefs.PlayedTutorial = true;

        // Checked first so the phases below never index past the end of Actions.
        if (CurrentIndex >= Actions.Count)
        {
            // Pass the test.
            IntegrationTest.Pass();
            return;
        }

        // The GC phase runs once per entry, then returns so the button phase starts on the next
        // frame. For example, at index 2 (MainMenu) the first frame collects, the second clicks
        // button_settings, and later frames poll for menu_settings(Clone).
        if (!IsLoadingLevel && !hasSimulatedLowMemory)
        {
            // Collect garbage.
            System.GC.Collect();
            Debug.LogWarning("Forced GC on screen " + Actions[CurrentIndex]["name"] + ".");
            hasSimulatedLowMemory = true;
            return;
        }

        if (!IsLoadingLevel && hasSimulatedLowMemory && !hasPressedButton)
        {
            // Press a button if we have one.
            string buttonToPress;
            // A missing object or a missing Button component leaves hasPressedButton false, so the
            // lookup is retried every frame until it succeeds; an entry without a "button" key
            // skips straight to the prereq phase.
            if (Actions[CurrentIndex].TryGetValue("button", out buttonToPress))
            {
                GameObject buttonObject = GameObject.Find(buttonToPress);
                if (buttonObject != null)
                {
                    Button button = buttonObject.GetComponent<Button>();
                    if (button != null)
                    {
                        button.Click();
                        hasPressedButton = true;
                        Debug.LogWarning("Pressed button " + buttonToPress + ".");
                    }
                    else
                    {
                        Debug.LogWarning("Waiting for button on " + buttonToPress + " to be created.");
                    }
                }
                else
                {
                    Debug.LogWarning("Waiting for " + buttonToPress + " to be created (for button press).");
                }
            }
            else
            {
                hasPressedButton = true;
            }
            return;
        }

        // With "prereq" absent this phase completes at once. Otherwise it stays incomplete,
        // logging each frame, until the object appears or, for "remove" entries, is gone.
        if (!IsLoadingLevel && hasSimulatedLowMemory && hasPressedButton && !hasRetrievedPrereq)
        {
            // Wait for the "prereq" object to show up.
            string prereq;
            if (Actions[CurrentIndex].TryGetValue("prereq", out prereq))
            {
                // Should we delete the prereq when we find it? (If so, it must be a button that says 'destroyOnClick')
                bool shouldRemovePrereq;
                // Only whether the "remove" key is found matters; the value read into
                // shouldRemovePrereq is not used. Entries such as Inbox use this to wait until
                // Inbox(Clone) has closed.
                if (Actions[CurrentIndex].TryGetValue("remove", out shouldRemovePrereq))
                {
                    GameObject prereqObject = GameObject.Find(prereq);
                    if (prereqObject == null)
                    {
                        hasRetrievedPrereq = true;
                    }
                    else
                    {
                        Debug.LogWarning("Waiting for " + prereq + " to be removed.");
                    }
                }
                else
                {
                    GameObject prereqObject = GameObject.Find(prereq);
                    // When waiting for appearance, the object must also be active in the hierarchy
                    // before the phase completes.
                    if (prereqObject != null && prereqObject.activeInHierarchy)
                    {
                        hasRetrievedPrereq = true;
                    }
                    else
                    {
                        Debug.LogWarning("Waiting for " + prereq + " to be created (for prereq).");
                    }
                }
            }
            else
            {
                hasRetrievedPrereq = true;
            }
            return;
        }

        if (!IsLoadingLevel && hasSimulatedLowMemory && hasPressedButton && hasRetrievedPrereq)
        {
            // If the action has a timeout, wait.

            bool shouldTimeout;
            // As with "remove", only the key's presence is checked. The first frame schedules
            // SignalWaitEnded two seconds ahead, and later frames do nothing until hasWaited is
            // set; only the VsScreen entry carries this key.
            if (Actions[CurrentIndex].TryGetValue("timeout", out shouldTimeout))
            {
                if (!scheduledWait)
                {
                    ThreadingUtil.Instance.RunOnBackgroundThread(SignalWaitEnded, 2.0f);
                    scheduledWait = true;
                    Debug.LogWarning("Inserting small wait...");
                }
                else if (hasWaited)
                {
                    ResetForNextAction();
                }
            }
            else
            {
                ResetForNextAction();
            }
        }
    }

    /// <summary>
    /// Called through the delayed call scheduled with ThreadingUtil; it only sets the flag that the
    /// timeout phase polls.
    /// </summary>
    private void SignalWaitEnded()
    {
        hasWaited = true;
    }

    private void ResetForNextAction()
    {
        // Clearing these flags makes the next entry start again at the GC phase.
        hasSimulatedLowMemory = false;
        hasPressedButton = false;
        hasRetrievedPrereq = false;
        CurrentIndex++;
    }
}
