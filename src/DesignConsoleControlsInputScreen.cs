/*
 * Builds a design console screen for tuning swipe input settings. Sliders write straight into the
 * shared GameplayConfigurationConstants instance. Per-device settings use entry 0 of InputSettings
 * on phones and entry 1 on tablets. ClampValues keeps the ice-shot height below the top-post
 * height as either one moves.
 */
using UnityEngine;

public class DesignConsoleControlsInputScreen : DesignConsoleScreen
{
    public DesignConsoleControlsInputScreen() : base("Input Settings")
    {
        AddToggle("Show Input Grid", GameplayConfigurationConstants.Instance.ShowInputGrid, ShowInputGrid);
        
        bool isTablet = GameplayConfigurationConstants.IsTablet;
        AddText("Using input settings for " + (isTablet ? "tablets" : "phones"));

        // Selects the InputSettings entry, which the slider lambdas below capture.
        int index = isTablet ? 1 : 0;
        AddSlider("Forgiveness Start", .3f, .5f, GameplayConfigurationConstants.Instance.ForgivenessZoneStart, f => { GameplayConfigurationConstants.Instance.ForgivenessZoneStart = f; });
        AddSlider("Expand Goal", 1, 2, GameplayConfigurationConstants.Instance.InputSettings[index].ExpandGoalFactor, f => { GameplayConfigurationConstants.Instance.InputSettings[index].ExpandGoalFactor = f; });
        AddSlider("Forgiveness Zone", 0, .5f, GameplayConfigurationConstants.Instance.InputSettings[index].ForgivenessZone, f => { GameplayConfigurationConstants.Instance.InputSettings[index].ForgivenessZone = f; });
        // Both screen-Y sliders route through ClampValues, passing 0 for the ice value and 1 for
        // the top-post value.
        AddSlider("Ice Shot", 0, 1, ()=> { return GameplayConfigurationConstants.Instance.InputSettings[index].ScreenYToHitOnIce; }, f => { ClampValues(f, 0); });
        AddSlider("Hit Top Post", 0, 1, () => { return GameplayConfigurationConstants.Instance.InputSettings[index].ScreenYToHitTopPost; }, f => { ClampValues(f, 1); });
        AddSlider( "Min Length", 0, 6, () => { return GameplayConfigurationConstants.Instance.MinSwipeLength; }, SetMinSwipe);
    }

    void ClampValues(float value, int index)
    {
        bool isTablet = GameplayConfigurationConstants.IsTablet;
        int localIndex = isTablet ? 1 : 0;

        ClampValues(value, ref GameplayConfigurationConstants.Instance.InputSettings[localIndex].ScreenYToHitOnIce, ref GameplayConfigurationConstants.Instance.InputSettings[localIndex].ScreenYToHitTopPost, .01f, index);
    }

    void ClampValues(float value, ref float lowest, ref float highest, float space, int index)
    {
        // Index 0 takes the new ice value, and index 1 pulls ice down to at most value minus
        // space. For example, top post set to 0.5 with ice at 0.6 moves ice to 0.49.
        lowest = index == 0 ? value : Mathf.Min(lowest, value - index * space);
        // Index 1 takes the new top-post value, and index 0 pushes top post up to at least value
        // plus space. For example, ice set to 0.7 with top post at 0.65 moves top post to 0.71.
        highest = index == 1 ? value : Mathf.Max(highest, value + (1 - index) * space);
    }

    void ShowInputGrid(bool b)
    {
        GameplayConfigurationConstants.Instance.ShowInputGrid = b;
        // Turning the grid off only clears the flag; the renderer is enabled only when turning it
        // on and a scene controller exists.
        if (b && GameSceneController != null)
        {
            GameSceneController.InputGridRenderer.enabled = true;
        }
    }

    void SetMinSwipe(float f)
    {
        GameplayConfigurationConstants.Instance.MinSwipeLength = f;
    }
}
