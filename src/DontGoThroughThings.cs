using UnityEngine;

/// <summary>
/// Keeps a fast body from passing through thin colliders between two physics steps: when a step
/// moved it further than a fraction of its own size, a ray along that step looks for a collider in
/// the way, and the body is put back where it enters that collider's box.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class DontGoThroughThings : MonoBehaviour
{
	/// <summary>Fraction of the body's smallest extent it may move in one step unchecked.</summary>
	public float SkinWidth = 0.1f;

	private Rigidbody body;
	private Vector3 previousPosition;
	private float minimumExtent;

	void Start()
	{
		body = GetComponent<Rigidbody>();
		previousPosition = body.position;
		var collider = GetComponent<Collider>();
		Vector3 extents = collider != null ? collider.bounds.extents : Vector3.zero;
		minimumExtent = Mathf.Min(Mathf.Min(extents.x, extents.y), extents.z);
	}

	void FixedUpdate()
	{
		Vector3 step = body.position - previousPosition;
		float distance = step.magnitude;
		if (distance > minimumExtent * (1f - SkinWidth) && distance > 0f)
		{
			Vector3 direction = step / distance;
			RaycastHit hit;
			if (Physics.Raycast(new Ray(previousPosition, direction), out hit) && hit.collider != null && hit.collider.gameObject != gameObject)
			{
				Bounds box = hit.collider.bounds;
				Vector3 reach = Vector3.Scale(box.extents, new Vector3(Mathf.Abs(direction.x), Mathf.Abs(direction.y), Mathf.Abs(direction.z)));
				float entry = Vector3.Dot(box.center - previousPosition, direction) - (reach.x + reach.y + reach.z);
				if (entry >= 0f && entry < distance)
				{
					body.position = previousPosition + direction * Mathf.Max(entry - minimumExtent * SkinWidth, 0f);
				}
			}
		}
		previousPosition = body.position;
	}
}
