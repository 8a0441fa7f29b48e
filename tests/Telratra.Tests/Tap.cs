using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The player's taps: the button shown under that name (within a root, if given) is clicked as a lifted touch clicks it.</summary>
static class Tap
{
	public static void On(string name, Component under = null)
	{
		var shown = Object.FindObjectsOfType<Rebar.Ui.Button>().Where(b => b.name == name && (under == null || Within(b.transform, under.transform))).ToList();
		Assert.True(shown.Count > 0, "no button " + name + " is shown");
		shown[shown.Count - 1].Click();   // the last one made: the dialog or screen on top
		EngineHost.RunFrame();
	}

	static bool Within(Transform t, Transform root)
	{
		for (; t != null; t = t.parent) if (t == root) return true;
		return false;
	}
}
