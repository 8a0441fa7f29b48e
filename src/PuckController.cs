using UnityEngine;
using Rebar.Util;

/// <summary>
/// Launches the puck for a shot and puts it back on the shooting spot when the game resets.
/// </summary>
public class PuckController : MonoBehaviour
{
	public GameSceneController Controller;

	/// <summary>Air drag of the shot in flight (the puck's body flies with it); the puck analyzers predict its path with it.</summary>
	public float Drag { get; private set; }

	private Rigidbody Body { get { return Controller.Puck.GetComponent<Rigidbody>(); } }

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(PlaceOnShotLocation, "GameEventReset", Controller.Events, false);
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	public void Launch(Vector3 velocity, ShotProperties shot)
	{
		Rigidbody body = Body;
		body.drag = Drag = shot.Drag;
		body.isKinematic = false;
		body.velocity = velocity;
		// The puck tumbles about the horizontal axis across its flight.
		body.angularVelocity = Vector3.Cross(Vector3.up, velocity.normalized) * shot.PuckTumbleSpeed;
		body.WakeUp();
	}

	/// <summary>
	/// Shot locations are ice coordinates with x across the rink (world z) and y along it (world x).
	/// </summary>
	void PlaceOnShotLocation(Notification note)
	{
		Rigidbody body = Body;
		Vector2 location = Controller.Game.CurrentLocation.Location;
		var collider = Controller.Puck.GetComponent<Collider>();
		float halfHeight = collider != null ? collider.bounds.extents.y : 0f;
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		body.position = new Vector3(location.y, halfHeight, location.x);
		Controller.Puck.transform.rotation = Quaternion.identity;
		body.drag = Drag = 0f;
	}
}
