/*
 * Spins the target steadily about one of its local axes; spinSpeed is the time for one full turn,
 * so the default of 4 gives 90 degrees per second.
 */
using UnityEngine;
using Rebar.Util;

public class TargetMovementBehaviorSpin : TargetMovementBehavior {

	public Vector3 Spin;

	protected override void Configure(TargetMovement targetMovementDefinition)
	{
		base.Configure(targetMovementDefinition);
		
        float spinSpeed = 360f / targetMovementDefinition.Properties.Get("spinSpeed", 4f);
        string axis = targetMovementDefinition.Properties.Get("axis", "y");
		// The "x" key maps to Vector3.forward and "z" to Vector3.right; any other value falls back
		// to up.
		switch(axis)
		{
		case "x":
			Spin = Vector3.forward * spinSpeed;
			break;
		case "z":
			Spin = Vector3.right * spinSpeed;
			break;
		case "y":
		default:
			Spin = Vector3.up * spinSpeed;
			break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(Controller.Paused) return;
		// Nothing turns while the game is paused, and the rotation scales with GlobalSpeed.
		transform.Rotate(Spin * Time.deltaTime * GlobalSpeed, Space.Self);
	}
}
