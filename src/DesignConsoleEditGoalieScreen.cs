/*
 * Shows a single text line saying the goalie screen is obsolete.
 */
using UnityEngine;

public class DesignConsoleEditGoalieScreen : DesignConsoleScreen
{

    public DesignConsoleEditGoalieScreen() : base("Goalie")
    {
        AddText("This screen is obsolete. Go to the belvaren.");
    }
}
