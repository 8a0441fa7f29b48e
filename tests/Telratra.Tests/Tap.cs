using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The player's taps: the button shown under that name (within a root, if given), the game's own or a uGUI one (a toggle too), is
/// clicked as a lifted touch clicks it.
/// </summary>
static class Tap
{
	public static void On(string name, Component under = null)
	{
		var shown = Object.FindObjectsOfType<MonoBehaviour>().Where(b => (b is Rebar.Ui.Button || b is UnityEngine.UI.Selectable && b is IPointerClickHandler)
			&& b.name == name && (under == null || Within(b.transform, under.transform))).ToList();
		Assert.True(shown.Count > 0, "no button " + name + " is shown");
		var last = shown[shown.Count - 1];   // the last one made: the dialog or screen on top
		if (last is Rebar.Ui.Button button) button.Click();
		else ((IPointerClickHandler)last).OnPointerClick(new PointerEventData(EventSystem.current));
		EngineHost.RunFrame();
	}

	static bool Within(Transform t, Transform root)
	{
		for (; t != null; t = t.parent) if (t == root) return true;
		return false;
	}
}
