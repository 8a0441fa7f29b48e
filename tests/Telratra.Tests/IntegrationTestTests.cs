using PlayerHost;
using Rebar.Ui;
using UnityEngine;
using UnityTest;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J33: the game's in-game integration tests, run from the builders' test scene by the Unity Test Tools stand-in's runner; the profiling screens.</summary>
public class IntegrationTestTests : EngineTest
{
	[Fact]
	public void TheRunnerRunsEachTestOfTheTestSceneToItsResult()
	{
		GameScenes.Register();
		Assert.False(GameScenes.RunTestScene(GameScenes.IntegrationTestScene));
		var results = Object.FindObjectOfType<TestRunner>().Results;
		Assert.Equal(new[] { "LoadTimeIntegrationTest", "LowMemoryIntegrationTest", "TargetBreakIntegrationTest" }, results.Select(r => r.Name));
		Assert.True(results[0].Result == TestRunner.ResultType.Success, results[0].Message);
		// the low-memory test waits for a dialog this version never shows; the target test has no target data (README)
		Assert.Equal(TestRunner.ResultType.Timeout, results[1].Result);
		Assert.Equal(TestRunner.ResultType.Timeout, results[2].Result);
		Assert.True(GameObject.Find("Tests"));   // kept across the scene loads
	}

	[Fact]
	public void LoadTimeIntegrationTestFailsWithoutItsTestRunner()
	{
		GameScenes.Register();
		IntegrationTest.Reset();
		new GameObject("Tests").AddComponent<LoadTimeIntegrationTest>();
		EngineHost.RunFrame();
		Assert.False(IntegrationTest.Passed);
	}

	[Fact]
	public void EachProfilingScreenOpensFromTheMainMenuAndRuns()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		GameScenes.Register();
		Assert.True(GameScenes.StartToMainMenu());
		Tap.On("button_profiling");

		DesignConsoleTests.Press("Rendering Stress Test");
		DesignConsoleTests.Slide("Draw Calls", 3);
		DesignConsoleTests.Slide("Goalie Test", 2);
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("Simple")).Select(r => r.sortingOrder).OrderBy(o => o));
		Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Goalie(Clone)"));
		DesignConsoleTests.Press("Back");

		DesignConsoleTests.Press("Physics Test");
		DesignConsoleTests.Press("Objects created");
		DesignConsoleTests.Slide("Static Colliders", 3);
		DesignConsoleTests.Press("Don't Go Through Things");
		EngineHost.RunFrames(5);
		Assert.True(GameObject.Find("DynamicPhysicsObject(Clone)").GetComponent<DontGoThroughThings>().enabled);
		Assert.Equal(3, GameObject.Find("StaticPhysicsObject(Clone)").transform.childCount);
		DesignConsoleTests.Press("Back");

		DesignConsoleTests.Press("Prefab Test");
		DesignConsoleTests.Press("Toggle expensive prefab 1");   // the goalie's scene
		EngineHost.RunFrames(3);
		Assert.NotNull(GameObject.Find("Loaded").GetComponent<GoalieResourceScript>());
		DesignConsoleTests.Press("Toggle expensive prefab 1");
		EngineHost.RunFrame();
		Assert.Null(GameObject.Find("Loaded"));
	}
}
