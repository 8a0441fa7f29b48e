using System;
using UnityEngine;

/// <summary>
/// An editable line of text with an optional label. It either keeps its own text or reads it
/// through a getter on every pass, and calls its handler with each edit.
/// </summary>
public class DesignConsoleTextFieldControl : DesignConsoleControl
{
    private readonly string label;
    private readonly Func<string> getText;
    private readonly Action<string> changed;
    private string text;

    public DesignConsoleTextFieldControl(string labelOrNull, string text, Action<string> changed = null)
    {
        label = labelOrNull;
        this.text = text;
        this.changed = changed;
    }

    public DesignConsoleTextFieldControl(string labelOrNull, Func<string> text, Action<string> changed)
    {
        label = labelOrNull;
        getText = text;
        this.changed = changed;
    }

    /// <summary>The text shown; setting it counts as an edit.</summary>
    public string Text
    {
        get { return getText != null ? getText() : text; }
        set
        {
            text = value;
            if (changed != null)
            {
                changed(value);
            }
        }
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        string current = Text;
        string edited = DisplayOnce(label, current);
        if (edited != current)
        {
            Text = edited;
        }
    }

    /// <summary>Draws a text field for this pass only and answers its text.</summary>
    public static string DisplayOnce(string labelOrNull, string text)
    {
        GUILayout.BeginHorizontal();
        if (labelOrNull != null)
        {
            GUILayout.Label(labelOrNull);
        }
        text = GUILayout.TextField(text ?? string.Empty);
        GUILayout.EndHorizontal();
        return text;
    }
}
