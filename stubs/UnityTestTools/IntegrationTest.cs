// Stand-in for Unity Test Tools (IntegrationTest, UnityTest.AssertionComponent): Pass and Fail are
// reported to the log through UnityEngine.Debug and kept in IntegrationTest.Passed / FailureMessage.
using UnityEngine;

public static class IntegrationTest
{
	/// <summary>null until a test reports, then true for a pass and false for a failure.</summary>
	public static bool? Passed { get; private set; }

	public static string FailureMessage { get; private set; }

	/// <summary>Clears the result before the next test runs.</summary>
	public static void Reset()
	{
		Passed = null;
		FailureMessage = null;
	}

	public static void Pass() { Pass(null); }

	public static void Pass(GameObject go)
	{
		if (Passed != false)
			Passed = true;
		Debug.Log("IntegrationTest passed" + (go != null ? ": " + go.name : string.Empty));
	}

	public static void Fail() { Fail(null, null); }

	public static void Fail(GameObject go, string reason)
	{
		// A failure is final until Reset: a later Pass does not clear it.
		Passed = false;
		FailureMessage = reason;
		Debug.LogError("IntegrationTest failed" + (go != null ? ": " + go.name : string.Empty) + (reason != null ? ": " + reason : string.Empty));
	}
}

namespace UnityTest
{
	public class AssertionComponent : MonoBehaviour, AssertionComponentConfigurator
	{
		public int UpdateCheckStartOnFrame { get; set; }
		public int UpdateCheckRepeatFrequency { get; set; }
		public bool UpdateCheckRepeat { get; set; }
		public float TimeCheckStartAfter { get; set; }
		public float TimeCheckRepeatFrequency { get; set; }
		public bool TimeCheckRepeat { get; set; }
		public AssertionComponent Component { get { return this; } }
	}
}
