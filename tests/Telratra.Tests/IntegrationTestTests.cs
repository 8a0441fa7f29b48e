using PlayerHost;
using UnityEngine;
using Xunit;

/// <summary>The game's in-game integration tests, run through the Unity Test Tools stand-in.</summary>
public class IntegrationTestTests : EngineTest
{
	[Fact]
	public void LoadTimeIntegrationTestLoadsEachSceneAndReportsAPass()
	{
		GameScenes.Register();
		IntegrationTest.Reset();
		new GameObject("TestRunner");
		new GameObject("Tests").AddComponent<LoadTimeIntegrationTest>();

		Assert.True(EngineHost.RunUntil(() => IntegrationTest.Passed != null, 500));
		Assert.True(IntegrationTest.Passed, IntegrationTest.FailureMessage);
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
}
