using System;
using UnityEngine;

/// <summary>
/// A labelled check box. It either keeps its own value or reads it through a getter on every
/// pass, and calls its handler whenever it is flipped.
/// </summary>
public class DesignConsoleToggleControl : DesignConsoleControl
{
    public delegate void OnChanged(bool value);

    private readonly string label;
    private readonly Func<bool> getValue;
    private readonly OnChanged changed;
    private bool value;

    public DesignConsoleToggleControl(string label, bool value, OnChanged changed)
    {
        this.label = label;
        this.value = value;
        this.changed = changed;
    }

    public DesignConsoleToggleControl(string label, Func<bool> value, OnChanged changed)
    {
        this.label = label;
        getValue = value;
        this.changed = changed;
    }

    private bool Value
    {
        get { return getValue != null ? getValue() : value; }
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        bool current = Value;
        if (GUILayout.Toggle(current, label) != current)
        {
            SetValue(!current);
        }
    }

    /// <summary>What flipping the check box does: keeps the new value and calls the handler.</summary>
    public void SetValue(bool newValue)
    {
        value = newValue;
        if (changed != null)
        {
            changed(newValue);
        }
    }

    /// <summary>Draws a check box for this pass only and answers its value.</summary>
    public static bool DisplayOnce(string label, bool value)
    {
        return GUILayout.Toggle(value, label);
    }
}
