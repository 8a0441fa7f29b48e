// Stand-in for the Unity engine: the 3D physics API (Physics, Rigidbody, colliders, collisions, physic
// materials, layers). No physics engine, plain motion: each physics step a body that is not kinematic moves by
// its velocity, with gravity and its drag as Unity applies them (v *= 1 - drag * dt). Colliders are the boxes
// around them (their bounds). A collider in a body's way (any but the body's own) stops the part of its motion
// into it: that part of the velocity is given back times the bounciness the two physic materials combine to
// (none below Unity's bounce threshold), and their combined friction slows the rest, as the contact's push
// does; the body does not pass through it, nor push it. A collider that the contact turns off (a target
// that breaks) lets the body through. Contacts: when a body's collider comes to overlap or touch another
// enabled collider, both objects get OnCollisionEnter once for that contact. A raycast hits nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		private static Vector3 gravityValue = new Vector3(0f, -9.81f, 0f);
		// A contact slower than this does not bounce (Unity's default); colliders this close (or closer) touch.
		private const float BounceThreshold = 2f, ContactOffset = 0.001f;

		public static Vector3 gravity { get { return gravityValue; } set { gravityValue = value; } }

		// The pairs of colliders touching after the last step (both ways round): a contact begins once.
		private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// Called by the player loop each physics step.
		internal static void Step(GameObject[] objects)
		{
			var colliders = new List<Collider>();
			foreach (var go in objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components) if (c is Collider collider && collider.enabled && !c.destroyed) colliders.Add(collider);
			var bodies = colliders.ConvertAll(c => c.GetComponentInParent<Rigidbody>());
			var now = new HashSet<(Collider, Collider)>();
			foreach (var go in objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.ToArray()) if (c is Rigidbody body && !body.isKinematic && !c.destroyed) Move(body, colliders, bodies, now);
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody bodyA = bodies[i], bodyB = bodies[j];
					if ((bodyA == null && bodyB == null) || bodyA == bodyB || now.Contains((a, b)) || !Solid(a) || !Solid(b) || !Overlap(a.bounds, b.bounds, out Vector3 point)) continue;
					Touch(a, bodyA, b, bodyB, point, now);
				}
			touching = now;
		}

		// The body moves by its velocity over the step; where a collider is in the way it stops there, the contact
		// takes its part of the velocity, and the rest of the step goes on (a puck landing on the ice slides on).
		private static void Move(Rigidbody body, List<Collider> colliders, List<Rigidbody> bodies, HashSet<(Collider, Collider)> now)
		{
			float dt = Time.fixedDeltaTime;
			Vector3 v = (body.velocity + gravityValue * dt) * Mathf.Clamp01(1f - body.drag * dt);
			for (int pass = 0; pass < 4 && dt > 0f && v != Vector3.zero; pass++)
			{
				Vector3 move = v * dt;
				float first = 1f;
				int axis = -1;
				Collider self = null, hit = null;
				for (int i = 0; i < colliders.Count; i++)
				{
					if (bodies[i] != body) continue;
					for (int j = 0; j < colliders.Count; j++)
						if (bodies[j] != body && Solid(colliders[j]) && Sweep(colliders[i].bounds, colliders[j].bounds, move, out float t, out int a) && t < first)
							(first, axis, self, hit) = (t, a, colliders[i], colliders[j]);
				}
				body.position += move * first;
				dt *= 1f - first;
				if (hit == null) break;
				body.velocity = v;
				// it touches the collider it met, and any other it touches there
				for (int j = 0; j < colliders.Count; j++)
					if (bodies[j] != body && Solid(colliders[j]) && !now.Contains((self, colliders[j])) && Overlap(self.bounds, colliders[j].bounds, out Vector3 point))
						Touch(self, body, colliders[j], bodies[j], point, now);
				v = body.velocity;
				if (Solid(hit)) v = Bounce(v, axis, self.sharedMaterial, hit.sharedMaterial);
			}
			body.velocity = v;
		}

		// When the box a, moved by move, meets the box b first (the fraction of the move) and on which axis; a box that
		// already reaches into b further than the contact offset is not stopped by it.
		private static bool Sweep(Bounds a, Bounds b, Vector3 move, out float enter, out int axis)
		{
			enter = float.NegativeInfinity;
			axis = -1;
			float exit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float low = b.min[i] - a.max[i], high = b.max[i] - a.min[i];   // a overlaps b on this axis while moved between these
				if (move[i] == 0f)
				{
					if (low >= 0f || high <= 0f) return false;
					continue;
				}
				float from = low / move[i], to = high / move[i];
				if (from > to) (from, to) = (to, from);
				if (from > enter) (enter, axis) = (from, i);
				exit = Mathf.Min(exit, to);
			}
			if (axis < 0 || enter >= exit || enter > 1f || exit <= 0f || enter * Mathf.Abs(move[axis]) < -ContactOffset) return false;
			enter = Mathf.Max(enter, 0f);
			return true;
		}

		// The velocity after meeting a collider on the axis: that part given back times the bounciness (none below the
		// threshold), the rest slowed by the friction of the contact's push.
		private static Vector3 Bounce(Vector3 v, int axis, PhysicMaterial a, PhysicMaterial b)
		{
			a = a ?? Default;
			b = b ?? Default;
			float into = v[axis];
			float after = Mathf.Abs(into) > BounceThreshold ? -into * Combine(a.bounciness, a.bounceCombine, b.bounciness, b.bounceCombine) : 0f;
			float slowing = Combine(a.dynamicFriction, a.frictionCombine, b.dynamicFriction, b.frictionCombine) * Mathf.Abs(after - into);
			v[axis] = 0f;
			v = v.magnitude > slowing ? v - v.normalized * slowing : Vector3.zero;
			v[axis] = after;
			return v;
		}

		// A contact's handler may turn a collider off (a target that breaks, a block that shatters).
		private static bool Solid(Collider c)
		{
			return c.enabled && !c.destroyed && c.gameObject.activeInHierarchy;
		}

		// A collider without a physic material has Unity's default one.
		private static readonly PhysicMaterial Default = new PhysicMaterial();

		// Two materials' values combine as the mode of the two that comes later in Average, Minimum, Multiply, Maximum.
		private static float Combine(float a, PhysicMaterialCombine modeA, float b, PhysicMaterialCombine modeB)
		{
			switch (Rank(modeA) >= Rank(modeB) ? modeA : modeB)
			{
			case PhysicMaterialCombine.Minimum: return Mathf.Min(a, b);
			case PhysicMaterialCombine.Multiply: return a * b;
			case PhysicMaterialCombine.Maximum: return Mathf.Max(a, b);
			default: return (a + b) * 0.5f;
			}
		}

		private static int Rank(PhysicMaterialCombine mode)
		{
			return mode == PhysicMaterialCombine.Minimum ? 1 : mode == PhysicMaterialCombine.Multiply ? 2 : (int)mode;
		}

		private static bool Overlap(Bounds a, Bounds b, out Vector3 point)
		{
			Vector3 min = Vector3.Max(a.min, b.min), max = Vector3.Min(a.max, b.max);
			point = (min + max) * 0.5f;
			return min.x <= max.x + ContactOffset && min.y <= max.y + ContactOffset && min.z <= max.z + ContactOffset;
		}

		// Two colliders touch: a contact that had not begun before this step is reported to both sides.
		private static void Touch(Collider a, Rigidbody bodyA, Collider b, Rigidbody bodyB, Vector3 point, HashSet<(Collider, Collider)> now)
		{
			now.Add((a, b));
			now.Add((b, a));
			if (touching.Contains((a, b))) return;
			Vector3 va = bodyA != null ? bodyA.velocity : Vector3.zero, vb = bodyB != null ? bodyB.velocity : Vector3.zero;
			Enter(a, bodyA, b, vb - va, point);
			Enter(b, bodyB, a, va - vb, point);
		}

		// The collider's object and its body's get the contact with the other collider.
		private static void Enter(Collider self, Rigidbody body, Collider other, Vector3 relativeVelocity, Vector3 point)
		{
			var collision = new Collision(other, relativeVelocity, new ContactPoint(point, (self.bounds.center - other.bounds.center).normalized));
			self.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
		}

		// No ray is cast, so none hits anything.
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
		public float drag;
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
