using System;
using UnityEngine;

/// <summary>
/// A labelled slider between min and max. It either keeps its own value or reads it through a
/// getter on every pass, and calls its handler whenever the value changes. The value is shown
/// beside it through a formatter (FloatDisplayer when none is given).
/// </summary>
public class DesignConsoleSliderControl : DesignConsoleControl
{
    public delegate void OnChanged(float value);
    public delegate float GetValue();

    private readonly string label;
    private readonly float min;
    private readonly float max;
    private readonly GetValue getValue;
    private readonly OnChanged changed;
    private readonly Func<float, string> displayer;
    private float value;

    public DesignConsoleSliderControl(string label, float min, float max, float value, OnChanged changed, Func<float, string> displayer = null)
        : this(label, min, max, (GetValue)null, changed, displayer)
    {
        this.value = value;
    }

    public DesignConsoleSliderControl(string label, float min, float max, GetValue value, OnChanged changed, Func<float, string> displayer = null)
    {
        this.label = label;
        this.min = min;
        this.max = max;
        getValue = value;
        this.changed = changed;
        this.displayer = displayer ?? FloatDisplayer;
    }

    private float Value
    {
        get { return getValue != null ? getValue() : value; }
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        float current = Value;
        float newValue = Draw(label, min, max, current, this.displayer);
        if (newValue != current)
        {
            SetValue(newValue);
        }
    }

    /// <summary>What moving the slider does: keeps the new value and calls the handler.</summary>
    public void SetValue(float newValue)
    {
        value = Mathf.Clamp(newValue, min, max);
        if (changed != null)
        {
            changed(value);
        }
    }

    public static string IntDisplayer(float value)
    {
        return ((int)value).ToString();
    }

    public static string FloatDisplayer(float value)
    {
        return value.ToString("0.###");
    }

    private static float Draw(string label, float min, float max, float value, Func<float, string> displayer)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label);
        value = GUILayout.HorizontalSlider(value, min, max);
        GUILayout.Label((displayer ?? FloatDisplayer)(value));
        GUILayout.EndHorizontal();
        return value;
    }

    /// <summary>Draws a slider for this pass only and answers its value.</summary>
    public static float DisplayOnce(string label, float min, float max, float value, Func<float, string> displayer = null)
    {
        return Draw(label, min, max, value, displayer);
    }

    /// <summary>Draws a slider for this pass only over value; true when it moved.</summary>
    public static bool DisplayOnce(string label, float min, float max, ref float value)
    {
        float newValue = Draw(label, min, max, value, null);
        if (newValue == value) return false;
        value = newValue;
        return true;
    }
}
