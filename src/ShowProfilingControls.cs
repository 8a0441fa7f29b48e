/*
 * Holds the prefabs and scene names the profiling screens use, builds those screens in Start, and
 * opens the profiling menu when clicked. Instance is assigned only in OnClick, while the menu,
 * physics and prefab screens read prefabs and screens through it, so their buttons work only after
 * the first click.
 */
using Rebar.Ui;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShowProfilingControls : MonoBehaviour
{
	public static ShowProfilingControls Instance;

    public GameObject HighPolySphere;
	public GameObject Goalie;
	public GameObject DynamicPhysicsObject;
	public GameObject StaticPhysicsObject;
	public GameObject StaticBoxCollider;
	public GameObject StaticCubeCollider;
	public GameObject StaticPuckCollider;
	public GameObject StaticSphereCollider;
	public GameObject DynamicBoxCollider;
	public GameObject DynamicCubeCollider;
	public GameObject DynamicPuckCollider;
	public GameObject DynamicSphereCollider;
	public GameObject Simple1;
	public GameObject Simple2;
    public string[] PrefabScenes;

	public StressTestScreen StressTestScreen;
	public PhysicsTestScreen PhysicsTestScreen;
	public PrefabTestScreen PrefabTestScreen;

    void Start()
	{
		// Caps the frame rate at 60 and syncs to every vertical blank so profiling runs at a
		// steady rate.
		Application.targetFrameRate = 60;
		QualitySettings.vSyncCount = 1;
        // maxCount sets each slider's upper bound and the number of instance slots.
        StressTest vertices = new StressTest("Vertices Test", this.HighPolySphere, maxCount: 50);
        StressTest goalie = new StressTest("Goalie Test", this.Goalie, maxCount: 50);
        StressTest drawCalls = new DrawCallStressTest("Draw Calls", this.Simple1, this.Simple2, maxCount: 1000);
        this.StressTestScreen = new StressTestScreen(vertices, goalie, drawCalls);
		this.PhysicsTestScreen = new PhysicsTestScreen();
        this.PrefabTestScreen = new PrefabTestScreen(this);
    }

    void OnClick()
    {
		Instance = this;
        DesignConsoleDisplayer.ShowDesignConsole(gameObject, new ProfilingControlsScreen());
    }
}
