// Stand-in for Unity Test Tools' integration test runner (UnityTest.TestRunner, UnityTest.TestComponent): the TestRunner
// object of a test scene runs the scene's tests one after another, each test's object active alone, until the test
// reports a pass or a failure (IntegrationTest) or its timeout passes, and logs each result.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTest
{
	/// <summary>Marks the object of one test in a test scene; the runner activates it when the test's turn comes.</summary>
	public class TestComponent : MonoBehaviour
	{
		/// <summary>Seconds the test may run before it fails by timeout (Unity Test Tools' default).</summary>
		public float timeout = 5f;
	}

	public class TestRunner : MonoBehaviour
	{
		public enum ResultType { Success, Failed, Timeout }

		public class TestResult
		{
			public string Name;
			public ResultType Result;
			public string Message;
		}

		public readonly List<TestResult> Results = new List<TestResult>();
		public bool Finished { get; private set; }

		List<TestComponent> tests;

		void Awake()
		{
			// each test waits for its turn inactive, so none starts before the runner
			tests = new List<TestComponent>(FindObjectsOfType<TestComponent>());
			foreach (var test in tests) test.gameObject.SetActive(false);
		}

		IEnumerator Start()
		{
			foreach (var test in tests)
			{
				IntegrationTest.Reset();
				// real time: a game paused by the test (time scale 0) does not hold its timeout back
				float end = Time.realtimeSinceStartup + test.timeout;
				test.gameObject.SetActive(true);
				while (IntegrationTest.Passed == null && Time.realtimeSinceStartup < end) yield return null;
				test.gameObject.SetActive(false);
				var result = new TestResult { Name = test.name, Message = IntegrationTest.FailureMessage };
				if (IntegrationTest.Passed == null) (result.Result, result.Message) = (ResultType.Timeout, "no result after " + test.timeout + " s");
				else result.Result = IntegrationTest.Passed.Value ? ResultType.Success : ResultType.Failed;
				Results.Add(result);
				string line = "Integration test " + result.Name + ": " + result.Result + (result.Message != null ? " (" + result.Message + ")" : string.Empty);
				if (result.Result == ResultType.Success) Debug.Log(line);
				else Debug.LogError(line);
			}
			Finished = true;
		}
	}
}
