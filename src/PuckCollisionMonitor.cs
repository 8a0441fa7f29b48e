using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Sits on the puck. Records which materials the puck touched during the current shot (one bit per
/// MaterialType) and posts "GameEventPuckCollision" for each contact, with the material, the
/// contact, its location and the impact speed.
/// </summary>
public class PuckCollisionMonitor : MonoBehaviour
{
	public GameSceneController Controller;

	/// <summary>Bit (1 &lt;&lt; (int) MaterialType) for every material touched since the shot began.</summary>
	public int PuckTouched { get; private set; }

	public bool GetPuckTouched(MaterialType type)
	{
		return (PuckTouched & (1 << (int)type)) != 0;
	}

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(ClearTouched, "GameEventShoot", Controller.Events, false);
		NotificationCenter.DefaultCenter.AddObserver(ClearTouched, "GameEventReset", Controller.Events, false);
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void ClearTouched(Notification note)
	{
		PuckTouched = 0;
	}

	void OnCollisionEnter(Collision collision)
	{
		MaterialType type = collision.collider != null ? collision.collider.sharedMaterial.GetMaterialType() : MaterialType.Puck;
		PuckTouched |= 1 << (int)type;

		ContactPoint contact = collision.contacts.Length > 0
			? collision.contacts[0]
			: new ContactPoint(transform.position, -collision.relativeVelocity.normalized);
		Controller.Events.PostNotification("GameEventPuckCollision", new Dictionary<string, object> {
			{ "collisionType", type },
			{ "contact", contact },
			{ "location", contact.point },
			{ "speed", collision.relativeVelocity.magnitude }
		});
	}
}
