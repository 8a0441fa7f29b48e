using UnityEngine;

/// <summary>
/// A line of text; the screen that made it may change Text at any time.
/// </summary>
public class DesignConsoleTextControl : DesignConsoleControl
{
    public string Text { get; set; }

    public DesignConsoleTextControl(string text)
    {
        Text = text;
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        GUILayout.Label(Text);
    }

    public static void DisplayOnce(string text)
    {
        GUILayout.Label(text);
    }

    /// <summary>A label and its value side by side.</summary>
    public static void DisplayOnce(string label, string value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label);
        GUILayout.Label(value);
        GUILayout.EndHorizontal();
    }
}
