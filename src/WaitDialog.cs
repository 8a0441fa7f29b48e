/*
 * Wait dialog whose cancel button can be hidden; hiding it also turns off closing with Escape.
 */
using UnityEngine;

public class WaitDialog : DialogOld
{
	public bool CancelButtonVisible
	{
		get { return Buttons[1].gameObject.activeSelf; }
		set { Buttons[1].gameObject.SetActive(value); CanCloseWithEscape = value; }
	}
}
