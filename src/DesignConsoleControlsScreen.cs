/*
 * Builds the debug console's controls menu, whose buttons push sub-screens for input settings,
 * shot settings and swipe display settings. Shot settings are reached in two steps, with the
 * button context carrying a number that encodes the stick power and the shot type.
 */
using UnityEngine;

public class DesignConsoleControlsScreen : DesignConsoleScreen
{
    #region Constructor

    public DesignConsoleControlsScreen()
        : base("Controls")
    {
        AddButton("Input Settings", GotoInputScreen);
        // Context 0 stands for the power 1 sticks and 1 for the power 3 sticks;
        // GotoShotSettingsScreen uses this to build its title.
        AddButton("Shot Settings for Power 1 Sticks", GotoShotSettingsScreen, 0);
        AddButton("Shot Settings for Power 3 Sticks", GotoShotSettingsScreen, 1);
        AddButton("Input Display Settings", GotoInputDisplayScreen);
    }

    #endregion

    #region Private methods

    private void GotoShotSettingsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        int index = (int)parameters.Context;
        DesignConsoleScreen screen = new DesignConsoleScreen("Shot Settings for Power " + (index == 0 ? "1" : "3") + " Sticks");
        // Encodes stick index and shot kind as index * 2 plus 0 for wrist or 1 for slap, so the
        // power 3 slap button carries 3.
        screen.AddButton("Wrist Shot Properties", GotoShotPowerScreen, index * 2);
        screen.AddButton("Slap Shot Properties", GotoShotPowerScreen, index * 2 + 1);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoShotPowerScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        int value = (int)parameters.Context;
        // Decodes that number: 3 gives 3 % 2 = 1 as the ShotType and 3 / 2 = 1 as the stick index.
        parameters.Displayer.PushScreen(new DesignConsoleShotControlsScreen((ShotType)(value % 2), value / 2));
    }

    private void GotoInputScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleControlsInputScreen());
    }

    private void GotoInputDisplayScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleScreen screen = new DesignConsoleScreen("Input Display Settings");
        // These sliders write straight into the shared gameplay constants instance rather than
        // into a copy.
        screen.AddSlider("Width", 0, 2, GameplayConfigurationConstants.Instance.SwipeStrokeWidth,
                         delegate(float f) { GameplayConfigurationConstants.Instance.SwipeStrokeWidth = f; });
        screen.AddSlider("Opacity", 0, 1, GameplayConfigurationConstants.Instance.SwipeStrokeOpacity,
                         delegate(float f) { GameplayConfigurationConstants.Instance.SwipeStrokeOpacity = f; });
        screen.AddSlider("Highlight Opacity", 0, 1, GameplayConfigurationConstants.Instance.SwipeHighlightOpacity,
                         delegate(float f) { GameplayConfigurationConstants.Instance.SwipeHighlightOpacity = f; });
        parameters.Displayer.PushScreen(screen);
    }

    #endregion
}
