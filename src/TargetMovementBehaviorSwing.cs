/*
 * Swings the target like a pendulum hanging from Pivot, offset by the goal location. The phase
 * advances 2π every Period, and the swing angle is MaxAngle times the cosine of the phase, in
 * degrees. Position follows a circle of radius PendulumLength in the Y-Z plane, and the transform
 * turns about world X by the change in angle since the last frame. Start advances once by
 * startDelta to offset the phase.
 */
using UnityEngine;
using Rebar.Util;

public class TargetMovementBehaviorSwing : TargetMovementBehavior {
    public float MaxAngle = 10;
    public Vector3 Pivot = new Vector3(0, 2.2f, 0);
    public float PendulumLength = 2f;
    public float Period = 3f;

    private float angle;
	private float startDelta;

    private void Start()
    {
        Update(startDelta);
    }

	private void Update () {
		Update(Time.deltaTime * GlobalSpeed);   
	}

    private void Update(float dt)
	{
		if(Controller.Paused) return;
		float oldAngle = angle;
        angle += dt * (Mathf.PI * 2 / Period);
        // Wraps the phase back into one turn; for example, a phase of 7 subtracts 2π once, leaving
        // about 0.717.
        int loops = (int) (angle / (Mathf.PI * 2));
        angle -= loops * (Mathf.PI * 2);
        float actualAngle = MaxAngle * Mathf.Cos(angle);
        float radianAngle = actualAngle * Mathf.Deg2Rad;
        float lastAngle = MaxAngle * Mathf.Cos(oldAngle);
        // At a swing angle of 0, the target hangs directly below the pivot.
        Position = Controller.ArenaConstants.GoalLocation + Pivot + 
            new Vector3(0, -Mathf.Cos(radianAngle), -Mathf.Sin(radianAngle)) * 
            PendulumLength;
        // The rotation is incremental, and the first frame starts from MaxAngle, so the transform
        // stays offset from its starting orientation by (actualAngle - MaxAngle).
        transform.Rotate(Vector3.right, actualAngle - lastAngle,
            Space.World);
	}
    
    protected override void Configure(TargetMovement targetMovementDefinition)
	{
		// These values replace the field initializers; an unparsable pivot falls back to (0, 1,
		// 0).
		MaxAngle = targetMovementDefinition.Properties.Get("maxAngle", 90f);
		if(!VectorUtilities.TryParse(targetMovementDefinition.Properties.Get("pivot", string.Empty), out Pivot))
		{
			Pivot = new Vector3(0, 1f, 0);
		}
		PendulumLength = targetMovementDefinition.Properties.Get("pendulumLength", 0.7f);
		Period = targetMovementDefinition.Properties.Get("period", 4f);
		// By default, the phase starts at a random point within one period.
		startDelta = targetMovementDefinition.Properties.Get("startDelta", Random.Range(0f, Period));
	}
}
