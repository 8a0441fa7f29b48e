/*
 * Base class for console screens: it keeps an ordered list of controls that subclasses fill
 * through the Add helpers, usually in their constructors, and draws them in that order on each
 * OnGUI call. Subclasses may instead override OnGUI to draw freely, and may override lifecycle
 * hooks that do nothing here. The helpers turn common value types, such as ints and enums, into
 * slider and selection-grid controls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DesignConsoleScreen
{
    public DesignConsoleScreen()
        : this("Design Console")
    {
    }
    public DesignConsoleScreen(string windowTitle)
    {
        WindowTitle = windowTitle;
    }

    public string WindowTitle { get; set; }
    /// <summary>
    /// Searches the scene on every access and yields null when no controller exists, so callers
    /// should read it once into a local.
    /// </summary>
    protected GameSceneController GameSceneController
    {
        get { return GameObject.FindObjectOfType<GameSceneController>(); }
    }

    /// <summary>
    /// Drawn in insertion order; ClearScreen replaces it with an empty list.
    /// </summary>
    private List<DesignConsoleControl> controls = new List<DesignConsoleControl>();

    public void AddControl(DesignConsoleControl control)
    {
        controls.Add(control);
    }

    /// <summary>
    /// The context object is passed back to the click handler, so one handler can serve several
    /// buttons.
    /// </summary>
    public void AddButton(string title, DesignConsoleButtonControl.ClickWithParameters click, object context = null)
    {
        controls.Add(new DesignConsoleButtonControl(title, click, context));
    }
    public void AddButton(string title, DesignConsoleButtonControl.ClickWithNoParameters click)
    {
        controls.Add(new DesignConsoleButtonControl(title, click));
    }
    public void AddSlider(string label, float min, float max, float value, DesignConsoleSliderControl.OnChanged changed)
    {
        controls.Add(new DesignConsoleSliderControl(label, min, max, value, changed));
    }
    public void AddSlider(string label, float min, float max, DesignConsoleSliderControl.GetValue value, DesignConsoleSliderControl.OnChanged changed)
    {
        controls.Add(new DesignConsoleSliderControl(label, min, max, value, changed));
    }
    /// <summary>
    /// Like AddSlider but with the integer display formatter; values passed to changed are still
    /// floats.
    /// </summary>
    public void AddIntSlider(string label, int min, int max, int value, DesignConsoleSliderControl.OnChanged changed)
    {
        DesignConsoleSliderControl control = new DesignConsoleSliderControl(label, min, max, value, changed, DesignConsoleSliderControl.IntDisplayer);
        controls.Add(control);
    }
    public void AddIntSlider(string label, int min, int max, DesignConsoleSliderControl.GetValue value, DesignConsoleSliderControl.OnChanged changed)
    {
        DesignConsoleSliderControl control = new DesignConsoleSliderControl(label, min, max, value, changed, DesignConsoleSliderControl.IntDisplayer);
        controls.Add(control);
    }

    public void AddOtherSlider(string label, float min, float max, float value, DesignConsoleSliderControl.OnChanged changed, Func<float, string> displayFormatter)
    {
        DesignConsoleSliderControl control = new DesignConsoleSliderControl(label, min, max, value, changed, displayFormatter);
        controls.Add(control);
    }

    /// <summary>
    /// The range runs from 0 to ten times the starting value, with 0.1 as the top when the value is
    /// 0; a value of 2.5 gives 0 to 25.
    /// </summary>
    public void AddDynamicRangeSlider(string label, float value, DesignConsoleSliderControl.OnChanged changed)
    {
        float min = 0;
        float max = value * 10;
        if (max == 0)
        {
            max = 0.1f;
        }
        AddSlider(label, min, max, value, changed);
    }

    public void AddToggle(string label, bool value, DesignConsoleToggleControl.OnChanged changed)
    {
        controls.Add(new DesignConsoleToggleControl(label, value, changed));
    }
    /// <summary>
    /// Returns the control so callers can change its text later.
    /// </summary>
    public DesignConsoleTextControl AddText(string text)
    {
        DesignConsoleTextControl control = new DesignConsoleTextControl(text);
        controls.Add(control);
        return control;
    }

    public DesignConsoleTextFieldControl AddTextField(string labelOrNull, string text, System.Action<string> changed = null)
    {
        DesignConsoleTextFieldControl control = new DesignConsoleTextFieldControl(labelOrNull, text, changed);
        controls.Add(control);
        return control;
    }

    public void AddSelectionGrid(string labelOrNull, int selected, string[] options, DesignConsoleSelectionGridControl.OnChanged changed, int width = -1)
    {
        controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, selected, options, changed, width));
    }

    /// <summary>
    /// Maps the enum value to its position in Enum.GetValues for the grid and maps a chosen index
    /// back to a value. The cast goes through object because T has no enum constraint. The
    /// selection is fixed at construction.
    /// </summary>
    public void AddEnumSelectionGrid<T>(string labelOrNull, T selected, Action<T> changed, int width = -1)
    {
        Array values = Enum.GetValues(typeof(T));
        controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, Array.IndexOf(values, selected), Enum.GetNames(typeof(T)),
            delegate(int i) { changed((T)(object)values.GetValue(i)); }, width));
    }
    /// <summary>
    /// Unlike the overload above, this one reads the current value through selected each time the
    /// grid asks for it.
    /// </summary>
    public void AddEnumSelectionGrid<T>(string labelOrNull, Func<T> selected, Action<T> changed, int width = -1)
    {
        Array values = Enum.GetValues(typeof(T));
        controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, delegate { return Array.IndexOf(values, selected()); }, Enum.GetNames(typeof(T)),
            delegate (int i) { changed((T)(object)values.GetValue(i)); }, width));
    }

    /// <summary>
    /// The checker decides whether the group shows, so a screen can show or hide several controls
    /// together.
    /// </summary>
    public void AddGroup(DesignConsoleControlGroup.ShouldBeVisibleChecker shouldBeVisible, params DesignConsoleControl[] controlsInGroup)
    {
        controls.Add(new DesignConsoleControlGroup(shouldBeVisible, controlsInGroup));
    }
    public void ClearScreen()
    {
        controls = new List<DesignConsoleControl>();
    }

    /// <summary>
    /// Each control is drawn with the displayer and this screen.
    /// </summary>
    public virtual void OnGUI(DesignConsoleDisplayer displayer)
    {
        foreach (DesignConsoleControl control in controls)
        {
            control.OnGUI(displayer, this);
        }
    }
    /// <summary>
    /// Lifecycle hooks are empty here; subclasses override the ones they need, as the save screen
    /// does with OnAppear.
    /// </summary>
    public virtual void OnPush() { }
    public virtual void OnPop() { }
    public virtual void OnDisappear() { }
    public virtual void OnAppear() { }
    public virtual void OnHide() { }
    public virtual void OnShow() { }
}
