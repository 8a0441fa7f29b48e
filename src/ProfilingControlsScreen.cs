/// <summary>
/// Top-level profiling menu with three buttons, each pushing one of the screens prebuilt by
/// ShowProfilingControls onto the displayer that raised the click. It reaches those screens through
/// ShowProfilingControls.Instance, which OnClick sets before showing this menu.
/// </summary>
public class ProfilingControlsScreen : DesignConsoleScreen
{
    public ProfilingControlsScreen() : base("Profiling Options")
    {
        AddButton("Rendering Stress Test", GotoStressTest);
        AddButton("Physics Test", GotoPhysicsTest);
        AddButton("Prefab Test", GotoPrefabTest);
    }

    void GotoStressTest(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(ShowProfilingControls.Instance.StressTestScreen);
    }

    void GotoPhysicsTest(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(ShowProfilingControls.Instance.PhysicsTestScreen);
    }

    void GotoPrefabTest(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(ShowProfilingControls.Instance.PrefabTestScreen);
    }
}
