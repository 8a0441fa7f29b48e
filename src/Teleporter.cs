/*
 * Each frame, slides a kinematic body downward, or returns a sleeping non-kinematic body to (0, 2,
 * 0) with zeroed velocities.
 */
using UnityEngine;


public class Teleporter : MonoBehaviour
{
	Rigidbody 				body;
	
	// Use this for initialization
	void Start ()
	{
		body = GetComponent<Rigidbody>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (body.isKinematic) {
			transform.Translate (0, -Time.deltaTime, 0);		
		} else if (body.IsSleeping ()) {
			Reset ();
		}
		
		// Runs in both modes, so a sinking kinematic object loops back from below -2 to height 2.
		if (transform.position.y < -2f) {
			Reset ();
		}
	}
	
	void Reset ()
	{
		transform.position = new Vector3 (0, 2, 0);
		transform.rotation = Quaternion.identity;
		
		if (!body.isKinematic) {
			body.velocity = new Vector3(0, 0, 0);
			body.angularVelocity = Vector3.zero;
		}
	}
}
