/*
 * Adds one toggle that starts on when the stored PlayerPrefs value is positive; each change stores
 * 1 or 0 and then resets the RequestParameters data.
 */
using Rebar.Analytics;
using UnityEngine;

public class DesignConsoleSauronScreen : DesignConsoleScreen
{
    public DesignConsoleSauronScreen() : base("Sauron")
    {
        AddToggle("Use Test Server", PlayerPrefs.GetInt("UseSauronTestHost", 0) > 0,
            delegate(bool value) {
                PlayerPrefs.SetInt("UseSauronTestHost", value ? 1 : 0);

                RequestParameters.Instance.ResetData();
            });
    }
}
