using UnityEngine;

/// <summary>
/// One integration step: gravity while airborne, sliding friction on the ice, and linear drag in
/// both cases.
/// </summary>
public class FlyingPuckPredictor : IterativePuckPredictor {
	private float g;
	private float c;
	private float fa;
	private float minY;

	public FlyingPuckPredictor(Vector3 v0, Vector3 p0, float drag, float minY, float friction) : base(v0, p0) {
		g = Physics.gravity.y;
		c = drag;
		fa = g * friction * 2; // using 2x so minimum of "friction" is actually g * friction, but it doesn't bounce as much so we'll use this factor
		this.minY = minY;
	}

	override protected void Step(Vector3 vStart, Vector3 pStart, out Vector3 vEnd, out Vector3 pEnd) {
		var a = Vector3.zero;

		// Uses the predicted next height, so the step that would cross minY already counts as on
		// the ice.
		var isInAir = pStart.y + vStart.y * dt > minY;
		if(isInAir) {
			a.y += g;
		} else {
			// g is negative, so fa is too, and the friction points against the velocity.
			a += vStart.normalized * fa;

			// Clamps friction so it stops the puck (vEnd becomes zero) instead of reversing it.
			if ((a * dt).sqrMagnitude > vStart.sqrMagnitude) {
				a = -vStart / dt;
			}
		}

		vEnd = vStart + a * dt;
		// Scales velocity by (1 - c*dt); c = 0.5 and dt = 0.02 keep 99% per step.
		vEnd += vEnd * -c * dt;

		pEnd = pStart + vEnd * dt;
		if(!isInAir) {
			vEnd.y = 0;
			pEnd.y = minY;
		}
	}
}
