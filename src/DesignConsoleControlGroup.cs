/// <summary>
/// Controls that are drawn only while their checker says they should be visible.
/// </summary>
public class DesignConsoleControlGroup : DesignConsoleControl
{
    public delegate bool ShouldBeVisibleChecker();

    private readonly ShouldBeVisibleChecker shouldBeVisible;
    private readonly DesignConsoleControl[] controls;

    /// <summary>
    /// The params array is kept as given, so children draw in argument order on each pass.
    /// </summary>
    public DesignConsoleControlGroup(ShouldBeVisibleChecker shouldBeVisible, params DesignConsoleControl[] controls)
    {
        this.shouldBeVisible = shouldBeVisible;
        this.controls = controls;
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        // A null checker means always visible. A non-null checker is asked again on every pass, so
        // visibility can change between frames.
        if (shouldBeVisible != null && !shouldBeVisible()) return;
        foreach (DesignConsoleControl control in controls)
        {
            control.OnGUI(displayer, screen);
        }
    }
}
