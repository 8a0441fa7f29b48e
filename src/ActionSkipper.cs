/*
 * Lets a touch skip the assigned ActionRunner to its next break point.
 */
using UnityEngine;
using Rebar.Ui;

public class ActionSkipper : Control {
	public ActionRunner SkipTarget;
	
	protected override bool TouchBegan (ConcreteTouch touch)
	{
		SkipTarget.FinishToNextBreakPoint();
		return true;
	}
}
