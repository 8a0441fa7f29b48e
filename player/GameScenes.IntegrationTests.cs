// The integration-test scene, as Unity Test Tools' batch runner is given it (the start's --test-scene): the TestRunner
// object, and under Tests (the object each test keeps across the scenes it loads) one object for each of the game's
// integration tests, run one after another by the Unity Test Tools stand-in's runner.
using System;
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		public const string IntegrationTestScene = "IntegrationTests";

		static partial void IntegrationTestParts();

		static partial void IntegrationTestParts()
		{
			EngineHost.RegisterScene(IntegrationTestScene, () =>
			{
				new GameObject("TestRunner").AddComponent<UnityTest.TestRunner>();
				var tests = new GameObject("Tests");
				// timeouts (s): three scene loads; the menus and a game stepped through; a shot at each target type
				TestObject(tests, typeof(LoadTimeIntegrationTest), 30f);
				TestObject(tests, typeof(LowMemoryIntegrationTest), 60f);
				TestObject(tests, typeof(TargetBreakIntegrationTest), 120f);
			});
		}

		static void TestObject(GameObject tests, Type test, float timeout)
		{
			var go = Child(tests, test.Name, false);
			go.AddComponent<UnityTest.TestComponent>().timeout = timeout;
			go.AddComponent(test);
		}

		/// <summary>
		/// Loads the test scene and runs frames until its runner has run each test (each result is in the log), then quits.
		/// True when every test passed.
		/// </summary>
		public static bool RunTestScene(string scene)
		{
			EngineHost.LoadFirstScene(scene);
			var runner = UnityEngine.Object.FindObjectOfType<UnityTest.TestRunner>();
			if (runner == null)
			{
				Debug.LogError("Scene '" + scene + "' holds no TestRunner.");
				return false;
			}
			EngineHost.RunUntil(() => runner == null || runner.Finished, int.MaxValue);
			// the batch run ends by quitting the game: scripts get OnApplicationQuit
			Application.Quit();
			EngineHost.RunFrame();
			if (!runner.Finished) return false;
			int passed = runner.Results.FindAll(r => r.Result == UnityTest.TestRunner.ResultType.Success).Count;
			Console.WriteLine(passed + " of " + runner.Results.Count + " integration tests passed.");
			return passed == runner.Results.Count;
		}
	}
}
