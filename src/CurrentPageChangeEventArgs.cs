/*
 * Carries the previous and new page X and Y of a page change; only this assembly can create one,
 * through the internal constructor.
 */
using UnityEngine;
using System;

public class CurrentPageChangeEventArgs : EventArgs {

	public int PreviousPageX { get; private set; }
	public int PreviousPageY { get; private set; }
	public int NewPageX { get; private set; }
	public int NewPageY { get; private set; }

	internal CurrentPageChangeEventArgs(int prevPageX, int prevPageY, int newPageX, int newPageY) {
		PreviousPageX = prevPageX;
		PreviousPageY = prevPageY;
		NewPageX = newPageX;
		NewPageY = newPageY;
	}
}
