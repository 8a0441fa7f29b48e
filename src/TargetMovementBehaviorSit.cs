/*
 * Places the target once at start: at the goal's x, at a height of goalSize.y plus the top of the
 * target bounds, and at a random z across the goal width, inset by the bounds.
 */
using UnityEngine;

public class TargetMovementBehaviorSit : TargetMovementBehavior
{
	private void Start()
	{
		Bounds targetBounds = GetTargetBounds();
		Vector3 goalLocation = Controller.ArenaConstants.GoalLocation;
		Vector3 goalSize = Controller.ArenaConstants.GoalSize;

		float x = goalLocation.x;
		float y = goalSize.y + targetBounds.max.y;
		float zMin = goalLocation.z - goalSize.x*0.5f - targetBounds.min.z;
		float zMax = goalLocation.z + goalSize.x*0.5f - targetBounds.max.z;

		Position = new Vector3(x, y, Random.Range(zMin, zMax));
	}
}
