// Stand-in for the Unity engine: the 3D physics API (Physics, Rigidbody, colliders, collisions, physic
// materials, layers). There is no physics world: bodies keep the values set on them and are not moved,
// a raycast hits nothing. Contacts only: each physics step, when a body's collider comes to overlap another
// enabled collider (their bounds), both objects get OnCollisionEnter once for that contact.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		private static Vector3 gravityValue = new Vector3(0f, -9.81f, 0f);

		public static Vector3 gravity { get { return gravityValue; } set { gravityValue = value; } }

		// The pairs of colliders touching after the last step: a contact begins once.
		private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// Called by the player loop each physics step.
		internal static void Step(GameObject[] objects)
		{
			var colliders = new List<Collider>();
			foreach (var go in objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components) if (c is Collider collider && collider.enabled && !c.destroyed) colliders.Add(collider);
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody bodyA = a.GetComponentInParent<Rigidbody>(), bodyB = b.GetComponentInParent<Rigidbody>();
					if ((bodyA == null && bodyB == null) || bodyA == bodyB || !Overlap(a.bounds, b.bounds, out Vector3 point)) continue;
					now.Add((a, b));
					if (touching.Contains((a, b))) continue;
					Vector3 va = bodyA != null ? bodyA.velocity : Vector3.zero, vb = bodyB != null ? bodyB.velocity : Vector3.zero;
					Enter(a, bodyA, b, vb - va, point);
					Enter(b, bodyB, a, va - vb, point);
				}
			touching = now;
		}

		private static bool Overlap(Bounds a, Bounds b, out Vector3 point)
		{
			Vector3 min = Vector3.Max(a.min, b.min), max = Vector3.Min(a.max, b.max);
			point = (min + max) * 0.5f;
			return min.x <= max.x && min.y <= max.y && min.z <= max.z;
		}

		// The collider's object and its body's get the contact with the other collider.
		private static void Enter(Collider self, Rigidbody body, Collider other, Vector3 relativeVelocity, Vector3 point)
		{
			var collision = new Collision(other, relativeVelocity, new ContactPoint(point, (self.bounds.center - other.bounds.center).normalized));
			self.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
		}

		// No colliders are simulated, so no ray hits anything.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public struct RaycastHit
	{
		private Collider m_Collider;

		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layer names live in its settings, which are not
		// here, so each new name gets the next free user layer (8..31) the first time it is asked for.
		private static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		private static readonly object sync = new object();

		private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (sync)
			{
				EnsureBuiltIns();
				foreach (var pair in names)
				{
					if (pair.Value == layerName) return pair.Key;
				}
				for (int layer = 8; layer < 32; layer++)
				{
					if (!names.ContainsKey(layer))
					{
						names[layer] = layerName;
						return layer;
					}
				}
				return -1;
			}
		}

		public static string LayerToName(int layer)
		{
			lock (sync)
			{
				EnsureBuiltIns();
				string name;
				return names.TryGetValue(layer, out name) ? name : string.Empty;
			}
		}

		private static void EnsureBuiltIns()
		{
			if (names.Count > 0) return;
			for (int i = 0; i < layerNames.Length; i++)
			{
				if (layerNames[i] != null) names[i] = layerNames[i];
			}
		}
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2
	}

	public class Rigidbody : Component
	{
		// Unity's default sleep threshold: mass-normalised kinetic energy below which a body rests.
		private const float SleepThreshold = 0.005f;

		private Vector3 m_Velocity;
		private Vector3 m_AngularVelocity;
		private int wokenFrame = -1;

		public float mass = 1f;
		public bool isKinematic;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;

		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

		// The body's pose is its transform's world pose.
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void WakeUp() { wokenFrame = Time.frameCount; }

		// A body at rest sleeps, unless it was woken during this frame.
		public bool IsSleeping()
		{
			if (isKinematic || wokenFrame == Time.frameCount) return false;
			return 0.5f * (m_Velocity.sqrMagnitude + m_AngularVelocity.sqrMagnitude) < SleepThreshold;
		}

		// Unity applies an explosion as a force over one physics step: falling off linearly to zero at
		// the radius, pushing away from the centre. That step's change of velocity is applied here.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			if (isKinematic) return;
			Vector3 offset = position - explosionPosition;
			float distance = offset.magnitude;
			float scale = 1f;
			if (explosionRadius > 0f)
			{
				if (distance > explosionRadius) return;
				scale = 1f - distance / explosionRadius;
			}
			Vector3 direction = distance > 0f ? offset / distance : Vector3.up;
			float mass = this.mass > 0f ? this.mass : 1f;
			m_Velocity += direction * (explosionForce * scale * Time.fixedDeltaTime / mass);
			WakeUp();
		}
	}

	public enum PhysicMaterialCombine
	{
		Average = 0,
		Minimum = 2,
		Multiply = 1,
		Maximum = 3
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float staticFriction = 0.6f;
		public float bounciness;
		public PhysicMaterialCombine frictionCombine;
		public PhysicMaterialCombine bounceCombine;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public PhysicMaterial sharedMaterial;

		public PhysicMaterial material { get { return sharedMaterial; } set { sharedMaterial = value; } }

		// World-space box around the collider; a plain collider has no extent.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 half = size * 0.5f;
				Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
					b.Encapsulate(m.MultiplyPoint3x4(center + corner));
				}
				return b;
			}
		}
	}

	public struct ContactPoint
	{
		private Vector3 m_Point;
		private Vector3 m_Normal;

		// For the host, to describe a contact it delivers with a Collision.
		public ContactPoint(Vector3 point, Vector3 normal)
		{
			m_Point = point;
			m_Normal = normal;
		}

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
	}

	public class Collision
	{
		private readonly Collider m_Collider;
		private readonly Vector3 m_RelativeVelocity;
		private readonly ContactPoint[] m_Contacts;

		// The contact step makes one for each side of a contact (the other collider, its velocity
		// relative to this side, the middle of the overlap).
		public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
		{
			m_Collider = collider;
			m_RelativeVelocity = relativeVelocity;
			m_Contacts = contacts ?? new ContactPoint[0];
		}

		public Collider collider { get { return m_Collider; } }
		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}
}
