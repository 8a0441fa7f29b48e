using UnityEngine;

/// <summary>
/// Switches the design console on and off for this device (the choice is kept in PlayerPrefs).
/// While it is off, the console's openers (ShowConsole objects) are hidden as scenes bring them
/// in; when it is turned on they show from the next scene loaded.
/// </summary>
public class DesignConsoleToggler : MonoBehaviour
{
    private const string EnabledKey = "DesignConsoleEnabled";

    private static DesignConsoleToggler instance;
    private static bool designConsoleEnabled;

    public static bool DesignConsoleEnabled
    {
        get { return designConsoleEnabled; }
        set
        {
            designConsoleEnabled = value;
            PlayerPrefs.SetInt(EnabledKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>Reads the stored choice and starts watching the scenes; once per run is enough.</summary>
    public static void Initialize()
    {
        designConsoleEnabled = PlayerPrefs.GetInt(EnabledKey, 0) != 0;
        if (instance != null) return;
        GameObject obj = new GameObject("DesignConsoleToggler");
        DontDestroyOnLoad(obj);
        instance = obj.AddComponent<DesignConsoleToggler>();
    }

    private void Update()
    {
        if (designConsoleEnabled) return;
        foreach (ShowConsole opener in FindObjectsOfType<ShowConsole>())
        {
            opener.gameObject.SetActive(false);
        }
    }
}
