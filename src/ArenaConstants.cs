/*
 * Holds arena measurements as inspector-editable fields on a component. The class has no behavior
 * of its own.
 */
using UnityEngine;

public class ArenaConstants : MonoBehaviour {
	public Vector3 GoalLocation = new Vector3(-26.86f, 0, 0);
	public Vector2 GoalSize = new Vector2(1.8288f, 1.2192f);
	public float BackWallX = -30.66175f;
	public float BackWallHeight = 3.5f;
	public float CeilingHeight = 22;
}
