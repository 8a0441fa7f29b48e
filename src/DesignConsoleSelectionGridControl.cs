using System;
using UnityEngine;

/// <summary>
/// A row (or grid, width options per row) of options of which one is selected, with an optional
/// label. It either keeps its own selection or reads it through a getter on every pass, and calls
/// its handler with the index of each new choice.
/// </summary>
public class DesignConsoleSelectionGridControl : DesignConsoleControl
{
    public delegate void OnChanged(int selected);

    private readonly string label;
    private readonly Func<int> getSelected;
    private readonly string[] options;
    private readonly OnChanged changed;
    private readonly int width;
    private int selected;

    public DesignConsoleSelectionGridControl(string labelOrNull, int selected, string[] options, OnChanged changed, int width = -1)
        : this(labelOrNull, (Func<int>)null, options, changed, width)
    {
        this.selected = selected;
    }

    public DesignConsoleSelectionGridControl(string labelOrNull, Func<int> selected, string[] options, OnChanged changed, int width = -1)
    {
        label = labelOrNull;
        getSelected = selected;
        this.options = options;
        this.changed = changed;
        this.width = width;
    }

    private int Selected
    {
        get { return getSelected != null ? getSelected() : selected; }
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        int current = Selected;
        int choice = DisplayOnce(label, current, options, width);
        if (choice != current)
        {
            Select(choice);
        }
    }

    /// <summary>What choosing an option does: keeps the index and calls the handler.</summary>
    public void Select(int index)
    {
        selected = index;
        if (changed != null)
        {
            changed(index);
        }
    }

    /// <summary>Draws a selection grid for this pass only and answers the selected index.</summary>
    public static int DisplayOnce(string labelOrNull, int selected, string[] options, int width = -1)
    {
        if (labelOrNull != null)
        {
            GUILayout.Label(labelOrNull);
        }
        // A width of -1 puts all options in one row.
        return GUILayout.SelectionGrid(selected, options, width > 0 ? width : options.Length);
    }
}
