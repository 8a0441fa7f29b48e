using PlayerHost;
using UnityEngine;
using Xunit;

/// <summary>The game's in-game integration tests, run through the Unity Test Tools stand-in.</summary>
public class IntegrationTestTests : EngineTest
{
	[Fact]
	public void LoadTimeIntegrationTestLoadsEachSceneAndReportsAPass()
	{
		// The test times the loads on the real clock: a first round compiles the scenes' code, as a device has it ready.
		RunLoadTimeIntegrationTest();
		EngineHost.Reset();
		EndGameRun();
		EngineHost.SetDataPath(DataFolder);

		RunLoadTimeIntegrationTest();
		Assert.True(IntegrationTest.Passed, IntegrationTest.FailureMessage);
		Assert.True(GameObject.Find("Tests"));   // kept across the scene loads
	}

	static void RunLoadTimeIntegrationTest()
	{
		GameScenes.Register();
		IntegrationTest.Reset();
		new GameObject("TestRunner");
		new GameObject("Tests").AddComponent<LoadTimeIntegrationTest>();
		Assert.True(EngineHost.RunUntil(() => IntegrationTest.Passed != null, 500));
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
}
