using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the design console: a stack of screens of which the top one is drawn through OnGUI,
/// with a bar to go back a screen or close the console.
/// Screens hear OnPush/OnPop when they enter and leave the stack, OnAppear/OnDisappear when they
/// become or stop being the top screen, and OnShow/OnHide when the console opens and closes over
/// them.
/// </summary>
public class DesignConsoleDisplayer : MonoBehaviour
{
    private readonly List<DesignConsoleScreen> screens = new List<DesignConsoleScreen>();
    private Vector2 scrollPosition;

    public DesignConsoleScreen CurrentScreen
    {
        get { return screens.Count > 0 ? screens[screens.Count - 1] : null; }
    }

    /// <summary>
    /// Opens the console on obj (adding a displayer to it if it has none) and pushes screen, or,
    /// without one, shows the screen left open last time or else the main screen.
    /// </summary>
    public static DesignConsoleDisplayer ShowDesignConsole(GameObject obj, DesignConsoleScreen screen)
    {
        DesignConsoleDisplayer displayer = obj.GetComponent<DesignConsoleDisplayer>();
        if (displayer == null)
        {
            displayer = obj.AddComponent<DesignConsoleDisplayer>();
        }
        displayer.ShowConsole();
        if (screen != null)
        {
            displayer.PushScreen(screen);
        }
        else if (displayer.CurrentScreen == null)
        {
            displayer.PushScreen(new DesignConsoleMainScreen());
        }
        return displayer;
    }

    public void PushScreen(DesignConsoleScreen screen)
    {
        DesignConsoleScreen previous = CurrentScreen;
        if (previous != null)
        {
            previous.OnDisappear();
        }
        screens.Add(screen);
        scrollPosition = Vector2.zero;
        screen.OnPush();
        screen.OnAppear();
    }

    /// <summary>Goes back to the screen below; popping the last screen closes the console.</summary>
    public void PopScreen()
    {
        DesignConsoleScreen top = CurrentScreen;
        if (top == null) return;
        top.OnDisappear();
        top.OnPop();
        GameplayConfigurationConstants.SaveFile();   // the edits made on it, to the active save slot
        screens.RemoveAt(screens.Count - 1);
        scrollPosition = Vector2.zero;
        if (CurrentScreen != null)
        {
            CurrentScreen.OnAppear();
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>Closes the console; its screens stay for the next time it is shown.</summary>
    public void HideConsole()
    {
        if (!enabled) return;
        enabled = false;
        if (CurrentScreen != null)
        {
            CurrentScreen.OnHide();
        }
        GameplayConfigurationConstants.SaveFile();
    }

    private void ShowConsole()
    {
        if (enabled) return;
        enabled = true;
        if (CurrentScreen != null)
        {
            CurrentScreen.OnShow();
        }
    }

    private void OnGUI()
    {
        DesignConsoleScreen screen = CurrentScreen;
        if (screen == null) return;

        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Back"))
        {
            PopScreen();
        }
        GUILayout.Label(screen.WindowTitle);
        if (GUILayout.Button("Close"))
        {
            HideConsole();
        }
        GUILayout.EndHorizontal();

        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        screen.OnGUI(this);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
