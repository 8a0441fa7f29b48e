/*
 * Opens the design console for this object when it receives an OnClick message.
 */
using UnityEngine;

public class ShowConsole : MonoBehaviour {
	void OnClick()
	{
		DesignConsoleDisplayer.ShowDesignConsole(gameObject, null);
	}
}
