using UnityEngine;

/// <summary>
/// A button; pressing it calls its handler, with the displayer, screen and the context object it
/// was made with when the handler takes parameters.
/// </summary>
public class DesignConsoleButtonControl : DesignConsoleControl
{
    public class ButtonClickParameters
    {
        public DesignConsoleDisplayer Displayer { get; private set; }
        public DesignConsoleScreen Screen { get; private set; }
        public DesignConsoleButtonControl Button { get; private set; }
        public object Context { get; private set; }

        public ButtonClickParameters(DesignConsoleDisplayer displayer, DesignConsoleScreen screen, DesignConsoleButtonControl button, object context)
        {
            Displayer = displayer;
            Screen = screen;
            Button = button;
            Context = context;
        }
    }

    public delegate void ClickWithParameters(ButtonClickParameters parameters);
    public delegate void ClickWithNoParameters();

    private readonly ClickWithParameters clickWithParameters;
    private readonly ClickWithNoParameters clickWithNoParameters;
    private readonly object context;

    public string Title { get; set; }

    public DesignConsoleButtonControl(string title, ClickWithParameters click, object context = null)
    {
        Title = title;
        clickWithParameters = click;
        this.context = context;
    }

    public DesignConsoleButtonControl(string title, ClickWithNoParameters click)
    {
        Title = title;
        clickWithNoParameters = click;
    }

    public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        if (GUILayout.Button(Title))
        {
            Click(displayer, screen);
        }
    }

    /// <summary>What a press of the button does.</summary>
    public void Click(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
    {
        if (clickWithParameters != null)
        {
            clickWithParameters(new ButtonClickParameters(displayer, screen, this, context));
        }
        else if (clickWithNoParameters != null)
        {
            clickWithNoParameters();
        }
    }

    /// <summary>Draws a button for this pass only; true when it was pressed.</summary>
    public static bool DisplayOnce(string title)
    {
        return GUILayout.Button(title);
    }
}
