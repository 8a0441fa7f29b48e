/*
 * Root menu of the design console. It holds a Time Scale slider, a save-slot status button, and
 * buttons that each push a newly built sub-screen onto the displayer. The save button's title
 * comes from the save slot stored in PlayerPrefs, read at construction and again on each OnAppear.
 * Every sub-screen is created at click time, so it starts from fresh state each visit.
 */
using Rebar;
using Rebar.Analytics;
using Rebar.Util;
using UnityEngine;

public class DesignConsoleMainScreen : DesignConsoleScreen
{
    private DesignConsoleButtonControl saveButton;

    public DesignConsoleMainScreen()
    {
        // Time.timeScale is read once here as the starting value. The 0 to 1 range lets time be
        // slowed or stopped at 0, but not sped up.
        this.AddSlider("Time Scale", 0, 1,
            Time.timeScale, v => Time.timeScale = v
        );
        this.AddButton("Data Recovery", this.GotoDataRecoveryScreen);
        this.AddButton("Cameras", this.GotoCamerasScreen);
        this.AddButton("Controls", this.GotoControlsScreen);
        this.AddButton("Physics", this.GotoPhysicsScreen);
        this.AddButton("Game Play", this.GamePlay);
        this.AddButton("Performance", this.Performance);
        this.AddButton("Version", this.ShowVersion);
        this.AddButton("Belvaren", this.GotoBelvarenScreen);

        // Built with an empty title and kept in a field, rather than added through AddButton, so
        // its title can be rewritten later. UpdateSaveButtonText must run after this assignment
        // because it dereferences saveButton.
        this.saveButton = new DesignConsoleButtonControl(string.Empty, this.GotoSaveScreen);
        this.UpdateSaveButtonText();
        this.AddControl(this.saveButton);

        this.AddButton("User Data", this.GotoUserDataScreen);
        this.AddButton("Remote Content Cache", this.GotoCacheScreen);

        this.AddButton("Logging", this.GotoLoggingScreen);
        this.AddButton("HockeyApp", this.GotoHockeyAppScreen);
        this.AddButton("In App Purchases", GotoInAppPurchasesScreen);
        this.AddButton("Time", GotoTimeScreen);
        
        this.AddButton("Team Play", this.GotoTeamPlayScreen);
        this.AddButton("Ads", this.GotoAdsScreen);

        this.AddButton("Sauron", this.GotoSauronScreen);
        this.AddButton("Browse Game Objects", this.GotoGameObjectScreen);
    }

    private void GotoControlsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleControlsScreen());
    }

    private void GotoPhysicsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsolePhysicsScreen());
    }

    private void GotoCamerasScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleCamerasScreen());
    }

    private void GotoSauronScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleSauronScreen());
    }

    private void ShowVersion(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleVersionScreen());
    }

    private void GotoSaveScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleSaveScreen());
    }

    private void GotoUserDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleUserDataScreen());
    }

    private void GotoCacheScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleRemoteCacheScreen());
    }

    private void GamePlay(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleGamePlayScreen());
    }

    private void Performance(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsolePerformanceScreen());
    }

    public override void OnAppear()
    {
        // Re-reads the slot so the title matches any change made while another screen was on top.
        this.UpdateSaveButtonText();
    }

    private void UpdateSaveButtonText()
    {
        // -1 is the fallback when the key is missing. A stored 2 gives "Save: Writing to slot 2",
        // while a missing key or a stored -1 gives "Save: Not Saving Changes".
        int saveSlot = PlayerPrefs.GetInt(GameplayConfigurationConstants.PlayerPrefsSaveSlotKey, -1);
        string buttonText;

        if (saveSlot == -1)
        {
            buttonText = "Save: Not Saving Changes";
        }
        else
        {
            buttonText = "Save: Writing to slot " + saveSlot;
        }

        this.saveButton.Title = buttonText;
    }

    private void GotoBelvarenScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleBelvarenScreen());
    }

    private void GotoLoggingScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleLoggingScreen());
    }

    private void GotoHockeyAppScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleHockeyAppScreen());
    }

    private void GotoInAppPurchasesScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleIAPScreen());
    }

    private void GotoDataRecoveryScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleDataRecoveryScreen());
    }

    private void GotoTimeScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleTimeScreen());
    }

    #pragma warning disable 612
    private void GotoTeamPlayScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The team play screen receives the save game that is current at the moment of the click.
        parameters.Displayer.PushScreen(new DesignConsoleTeamPlayScreen(TelratraSaveManager.Instance.CurrentSaveGame));
    }
    #pragma warning restore 612

    private void GotoAdsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleAdsScreen());
    }

    private void GotoGameObjectScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // Game object browsing starts from the hierarchy root screen.
        parameters.Displayer.PushScreen(new DesignConsoleHierarchyBrowserRootScreen());
    }
}
