/*
 * Previews a shot by placing copies of the scene's puck as children of this object. The copies
 * follow the path a FlyingPuckPredictor computes, one per fixed time step.
 */
using UnityEngine;
using System.Collections.Generic;

public class StickDesigner : MonoBehaviour {

	private GameSceneController Controller;
	public float StickVelocity = 10.0f;
	public float Angle = 10.0f;
	public float Drag = 0.47f;

	private void SetupReferences() 
	{
		Controller = Object.FindObjectOfType<GameSceneController>();
	}

	/// <summary>
	/// Children are listed before destroying so the transform isn't changed mid-iteration;
	/// DestroyImmediate is needed outside play mode.
	/// </summary>
	public void ClearPreview() {
		var children = new List<Transform>();
		foreach (Transform child in transform) children.Add(child);
		foreach (Transform child in children) 
		{
			if (Application.isPlaying) Object.Destroy(child.gameObject);
			else Object.DestroyImmediate(child.gameObject);
		}
	}

	public void CreatePreview()
	{
		ClearPreview();
		SetupReferences();

		Vector3 vel;
		// Angle is in degrees: 10 at speed 10 gives velocity (-9.85, 1.74, 0).
		var sinAngle = Mathf.Sin(Angle * Mathf.PI / 180.0f);
		var cosAngle = Mathf.Cos(Angle * Mathf.PI / 180.0f);
		vel.x = - cosAngle * StickVelocity;
		vel.y = sinAngle * StickVelocity;
		vel.z = 0;

		var puckHalfHeight = Controller.Puck.GetComponent<Collider>().bounds.extents.y;
		var pos = new Vector3(0, puckHalfHeight + 0.00001f, 0);
		
		var predictor = new FlyingPuckPredictor(vel, pos, Drag, puckHalfHeight, Controller.PuckAnalyzer.GetFrictionBetweenIceAndPuck());

		float t = 0;
		do {
			Vector3 velocity;
			predictor.GetValues(t, out velocity, out pos);

			var obj = MonoBehaviour.Instantiate(Controller.Puck, pos, Quaternion.identity);
			obj.transform.SetParent(transform);
			obj.name = "Puck at t=" + t;
			obj.SetActive(true);
			
			// The first sample at or below rest height is still placed, then the loop stops.
			t += Time.fixedDeltaTime;
		} while (pos.y > puckHalfHeight);
	}
}
