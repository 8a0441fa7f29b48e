/*
 * Shows one slider per stress test; moving a slider sets that test's instance count.
 */
using System.Collections.Generic;
using UnityEngine;

public class StressTestScreen : DesignConsoleScreen
{
    public StressTestScreen(params StressTest[] tests)
        : this((IEnumerable<StressTest>)tests)
    {}

    public StressTestScreen(IEnumerable<StressTest> tests) : base("Stress Test")
	{
		foreach (StressTest test in tests)
		{
			// Per-iteration copy, so each slider's lambda keeps its own test.
			var thisTest = test;
			AddSlider(test.TestName, 0, test.MaxCount, test.Count, (f) => thisTest.Count = Mathf.RoundToInt(f));
		}
	}
}
