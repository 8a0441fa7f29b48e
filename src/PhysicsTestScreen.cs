/*
 * Builds a design console screen for trying Unity physics settings on two objects: one dynamic
 * rigidbody object, and one static object that holds up to 100 child colliders laid out along the
 * x axis. Each control stores its value in a field and, if the objects exist, applies it to them
 * at once. If they don't exist yet, SetObjectsCreated replays the stored fields as it instantiates
 * the objects. All prefabs come from ShowProfilingControls.Instance, so that must be set before
 * objects are created. Changing static collider type, spacing or orientation destroys the static
 * colliders and builds them again through SetColliders.
 */
using Rebar.Ui;
using System;
using UnityEngine;

public class PhysicsTestScreen : DesignConsoleScreen
{
	private bool created;
	private GameObject instantiatedDynamic;
	private GameObject instantiatedStatic;
	/// <summary>
	/// Number of static colliders requested by the slider; it is kept even while no objects exist.
	/// </summary>
	private int colliderCount;

	const int MaxColliders = 100;
	/// <summary>
	/// Slot i holds the static collider placed at x = i * separation, or null when that slot is
	/// empty.
	/// </summary>
	GameObject[] staticColliders = new GameObject[MaxColliders];

	private GameObject dynamicCollider;
	/// <summary>
	/// Stored as the selection grid index, which is cast straight to RigidbodyInterpolation: 0
	/// None, 1 Interpolate, 2 Extrapolate.
	/// </summary>
	private int dynamicInterpolation;
	private int staticCollisionDetection;
	/// <summary>
	/// Index 2 is CollisionDetectionMode.ContinuousDynamic, so the dynamic grid starts on its third
	/// entry.
	/// </summary>
	private int dynamicCollisionDetection = (int)CollisionDetectionMode.ContinuousDynamic;
	private bool randomizeColliderOrientation;
	private bool dontGoThroughThings;
	private ColliderType dynamicColliderType;
	private ColliderType staticColliderType;
	private float separation;

	enum ColliderType
	{
		BoxCollider,
		CubeMesh,
		PuckMesh,
		SphereMesh
	}

	public PhysicsTestScreen() : base("Profiling Options")
	{
		AddToggle("Objects created", created, SetObjectsCreated);
		AddSlider("Static Colliders", 0, MaxColliders, colliderCount, f => SetColliders(Mathf.RoundToInt(f)));
		AddSelectionGrid("Dynamic Collision", dynamicCollisionDetection, new[] { "Discrete", "Continuous", "Cont. Dynamic" }, SetDynamicCollision);
		AddSelectionGrid("Dynamic Collider", (int)dynamicColliderType, new[] { "Box", "Cube Mesh", "Puck Mesh", "Sphere Mesh" }, SetDynamicColliderType, (int)ColliderType.PuckMesh);
		AddSelectionGrid("Static Collision", staticCollisionDetection, new[] { "Discrete", "Continuous", "Cont. Dynamic" }, SetStaticCollision);
		AddSelectionGrid("Static Collider", (int)staticColliderType, new[] { "Box", "Cube Mesh", "Puck Mesh", "Sphere Mesh" }, SetStaticColliderType, (int)ColliderType.PuckMesh);
		AddSelectionGrid("Dynamic Interpolation", dynamicInterpolation, new[] { "None", "Interpolate", "Extrapolate" }, SetDynamicInterpolation);
		AddToggle("Randomize collider orientation", randomizeColliderOrientation, SetRandomizeColliderOrientation);
		AddSlider("Separation", 0, 3f, separation, SetSeparation);
		AddToggle("Don't Go Through Things", dontGoThroughThings, SetDontGoThroughThings);
	}

	/// <summary>
	/// Creating instantiates the dynamic object first and replays every stored dynamic setting on
	/// it, then the static object and its colliders. Destroying removes the static colliders and
	/// both root objects. Asking for the current state again does nothing.
	/// </summary>
	void SetObjectsCreated(bool shouldExist)
	{
		if (created != shouldExist)
		{
			if (!shouldExist)
			{
				for (int i = 0; i < MaxColliders; i ++)
				{
					if (staticColliders[i] != null)
					{
						UnityEngine.Object.Destroy(staticColliders[i]);
						staticColliders[i] = null;
					}
				}
				UnityEngine.Object.Destroy(instantiatedDynamic);
				UnityEngine.Object.Destroy(instantiatedStatic);
			}
			else
			{
				instantiatedDynamic = UnityEngine.Object.Instantiate(ShowProfilingControls.Instance.DynamicPhysicsObject);
				SetDynamicCollision(dynamicCollisionDetection);
				SetDynamicInterpolation(dynamicInterpolation);
				SetDontGoThroughThings(dontGoThroughThings);
				SetDynamicColliderType((int)dynamicColliderType);

				instantiatedStatic = UnityEngine.Object.Instantiate(ShowProfilingControls.Instance.StaticPhysicsObject);
				SetStaticCollision(staticCollisionDetection);

				// Builds the static colliders from the count chosen while the objects did not
				// exist.
				SetColliders(colliderCount);
			}

			created = shouldExist;
		}
	}

	/// <summary>
	/// Grows or shrinks the static set to count, touching only the slots whose state must change,
	/// so surviving colliders keep their position and rotation. Example: with 5 present, count 3
	/// destroys slots 3 and 4, and a later count 8 fills slots 3 to 7. With no static object yet,
	/// only the count is stored.
	/// </summary>
	void SetColliders(int count)
	{
		colliderCount = count;

		if (instantiatedStatic != null)
		{
			for (int i = 0; i < MaxColliders; i ++)
			{
				bool shouldBeInstantiated = i < count;
				if ((staticColliders[i] == null) && shouldBeInstantiated)
				{
					GameObject collider = staticColliders[i] =  InstantiateCollider(staticColliderType, false, instantiatedStatic.transform);
					if (randomizeColliderOrientation)
					{
						collider.transform.rotation = UnityEngine.Quaternion.LookRotation(UnityEngine.Random.onUnitSphere);
					}
					// World-space position, set after InstantiateCollider has zeroed the local
					// position; with separation 1.5, slot 4 lands at x = 6.
					collider.transform.position = new Vector3(i * separation, 0, 0);
				}
				else if ((staticColliders[i] != null) && !shouldBeInstantiated)
				{
					UnityEngine.Object.Destroy(staticColliders[i]);
					staticColliders[i] = null;
				}
			}
		}
	}

	/// <summary>
	/// The grid index is cast directly, so 0, 1 and 2 map to Discrete, Continuous and
	/// ContinuousDynamic.
	/// </summary>
	void SetDynamicCollision(int i)
	{
		if (instantiatedDynamic != null)
		{
			CollisionDetectionMode cd = (CollisionDetectionMode)i;
			instantiatedDynamic.GetComponent<Rigidbody>().collisionDetectionMode = cd;
		}
		dynamicCollisionDetection = i;
	}

	void SetStaticCollision(int i)
	{
		if (instantiatedStatic != null)
		{
			CollisionDetectionMode cd = (CollisionDetectionMode)i;
			instantiatedStatic.GetComponent<Rigidbody>().collisionDetectionMode = cd;
		}
		staticCollisionDetection = i;
	}

	void SetRandomizeColliderOrientation(bool b)
	{
		// Hack: destroy existing static colliders to make them re-randomize.
		int prevCount = colliderCount;
		SetColliders(0);
		randomizeColliderOrientation = b;
		SetColliders(prevCount);
	}
	
	void SetSeparation(float f)
	{
		// Hack: destroy existing static colliders to make them re-position.
		int prevCount = colliderCount;
		SetColliders(0);
		separation = f;
		SetColliders(prevCount);
	}

	void SetDynamicInterpolation(int i)
	{
		if (instantiatedDynamic != null)
		{
			RigidbodyInterpolation cd = (RigidbodyInterpolation)i;
			instantiatedDynamic.GetComponent<Rigidbody>().interpolation = cd;
		}
		dynamicInterpolation = i;
	}

	void SetDontGoThroughThings(bool b)
	{
		if (instantiatedDynamic != null)
		{
			var comp = instantiatedDynamic.GetComponent<DontGoThroughThings>();
			comp.enabled = b;
		}
		dontGoThroughThings = b;
	}

	/// <summary>
	/// Unlike the static setters, this replaces the single dynamic collider at once, destroying the
	/// previous one first; the type is stored either way.
	/// </summary>
	void SetDynamicColliderType(int i)
	{
		this.dynamicColliderType = (ColliderType)i;
		if (instantiatedDynamic != null)
		{
			if (dynamicCollider != null)
			{
				UnityEngine.Object.Destroy(dynamicCollider);
			}
			dynamicCollider = InstantiateCollider(dynamicColliderType, true, instantiatedDynamic.transform);
		}
	}

	void SetStaticColliderType(int i)
	{
		// Hack: destroy existing static colliders to create new ones.
		int prevCount = colliderCount;
		SetColliders(0);
		this.staticColliderType = (ColliderType)i;
		SetColliders(prevCount);
	}

	/// <summary>
	/// Instantiates the static or dynamic prefab for the type and makes it a child of parent,
	/// sitting at the parent's origin with no local rotation.
	/// </summary>
	GameObject InstantiateCollider(ColliderType type, bool forDynamic, Transform parent)
	{
		GameObject collider = null;
		switch (type)
		{
			case ColliderType.BoxCollider:
				collider = UnityEngine.Object.Instantiate(forDynamic ? ShowProfilingControls.Instance.DynamicBoxCollider : ShowProfilingControls.Instance.StaticBoxCollider);
				break;

			case ColliderType.CubeMesh:
				collider = UnityEngine.Object.Instantiate(forDynamic ? ShowProfilingControls.Instance.DynamicCubeCollider : ShowProfilingControls.Instance.StaticCubeCollider);
				break;

			case ColliderType.PuckMesh:
				collider = UnityEngine.Object.Instantiate(forDynamic ? ShowProfilingControls.Instance.DynamicPuckCollider : ShowProfilingControls.Instance.StaticPuckCollider);
				break;

			case ColliderType.SphereMesh:
				collider = UnityEngine.Object.Instantiate(forDynamic ? ShowProfilingControls.Instance.DynamicSphereCollider : ShowProfilingControls.Instance.StaticSphereCollider);
				break;
		}
		// SetParent keeps the world transform by default, which rewrites localScale; restoring the
		// prefab's own scale afterwards makes that scale apply relative to the parent instead.
		var scale = collider.transform.localScale;
		collider.transform.SetParent(parent);
		collider.transform.localScale = scale;
		collider.transform.localPosition = UnityEngine.Vector3.zero;
		collider.transform.localRotation = UnityEngine.Quaternion.identity;

		return collider;
	}
}
