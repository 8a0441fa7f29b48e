/// <summary>
/// One element of a design console screen, drawn with GUILayout on every OnGUI pass.
/// </summary>
public abstract class DesignConsoleControl
{
    public abstract void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen);
}
