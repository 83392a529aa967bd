// Stand-in for the engine's physics (UnityEngine): rigidbodies, colliders, collisions, ray and overlap tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public partial class PhysicMaterial : Object { }

	public partial class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Delta(force, mode); }
		/// <summary>
		/// Torque here changes angularVelocity through Delta, which divides by mass just as it does
		/// for linear force. Unity scales torque by the body's inertia tensor instead, so spin
		/// rates differ from the engine.
		/// </summary>
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocity += Delta(torque, mode); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.rotation * torque, mode); }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
		{
			Vector3 d = transform.position - (explosionPosition - new Vector3(0, upwardsModifier, 0));
			float r = d.magnitude;
			if (r == 0 || (explosionRadius > 0 && r > explosionRadius)) return;
			AddForce(d * ((explosionRadius > 0 ? 1 - r / explosionRadius : 1) * explosionForce / r), mode);
		}
		Vector3 Delta(Vector3 f, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
				case ForceMode.Impulse: return f / mass;
				default: return f;
			}
		}

		void FixedUpdate()
		{
			if (isKinematic) return;
			float dt = Time.fixedDeltaTime;
			if (useGravity) velocity += Physics.gravity * dt;
			velocity *= Math.Max(0, 1 - drag * dt);
			angularVelocity *= Math.Max(0, 1 - angularDrag * dt);
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * (float)(180 / Math.PI), angularVelocity / w) * transform.rotation;
			Physics.Contacts(this);
		}
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; }
				return null;
			}
		}
		public Bounds bounds
		{
			get
			{
				MeshCollider mc = this as MeshCollider;
				Mesh m = mc != null ? mc.sharedMesh : null;
				if (m == null) { MeshFilter f = GetComponent<MeshFilter>(); if (f != null) m = f.sharedMesh; }
				if (m == null)
				{
					Vector3 s = transform.lossyScale;
					return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
				}
				Matrix4x4 w = transform.localToWorldMatrix;
				Vector3 c = m.bounds.center, e = m.bounds.extents;
				Bounds b = new Bounds(w.MultiplyPoint3x4(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(w.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				return b;
			}
		}
		/// <summary>
		/// Tests only the world-space axis-aligned box from bounds, never the collider's real
		/// shape, so rotated or round colliders can be hit where Unity would miss them; Unity tests
		/// the actual collider geometry.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Cast(ray.origin, ray.direction.normalized, 0, distance, out hitInfo); }

		// Sweeps a point (radius 0) or a sphere along the ray against the bounds; a start inside them is no hit, as in the engine.
		internal bool Cast(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Bounds b = bounds;
			Vector3 lo = b.min, hi = b.max;
			float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z }, l = { lo.x - radius, lo.y - radius, lo.z - radius }, h = { hi.x + radius, hi.y + radius, hi.z + radius };
			float tmin = 0, tmax = maxDistance, sign = 0;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0) { if (o[i] < l[i] || o[i] > h[i]) return false; continue; }
				float t1 = (l[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i], s = -1;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0) return false;
			Vector3 p = origin + dir * tmin;
			hit.point = radius > 0 ? Physics.Closest(b, p) : p;
			hit.normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
			hit.distance = tmin;
			hit.collider = this;
			return true;
		}
	}

	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public partial struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	public partial class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = -5, AllLayers = -1;
		const float Inf = float.PositiveInfinity;
		static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>(), touching = new HashSet<(Collider, Collider)>();
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		public static RaycastHit[] RaycastAll(Ray ray, float distance = Inf, int layerMask = DefaultRaycastLayers) { return Sweep(ray.origin, ray.direction, 0, distance, layerMask); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Inf, int layerMask = DefaultRaycastLayers) { return Sweep(origin, direction, 0, distance, layerMask); }
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = Inf, int layerMask = DefaultRaycastLayers) { return Sweep(ray.origin, ray.direction, radius, distance, layerMask); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = Inf, int layerMask = DefaultRaycastLayers) { return Sweep(origin, direction, radius, distance, layerMask); }
		static RaycastHit[] Sweep(Vector3 origin, Vector3 direction, float radius, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			foreach (Collider c in Live(layerMask)) { RaycastHit h; if (c.Cast(origin, d, radius, distance, out h)) hits.Add(h); }
			return hits.ToArray();
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			// A collider counts if its bounds box comes within radius of position, not its actual
			// shape as in Unity, so the corners of a bounds box can report an overlap that Unity
			// would not.
			return Live(layerMask).FindAll(c => (Closest(c.bounds, position) - position).sqrMagnitude <= radius * radius).ToArray();
		}
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			ignored.RemoveWhere(p => !p.Item1 || !p.Item2);
			if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
			else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
		}

		static List<Collider> Live(int layerMask)
		{
			List<Collider> l = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
				if (c.enabled && c.gameObject.active && ((1 << c.gameObject.layer) & layerMask) != 0) l.Add(c);
			return l;
		}
		internal static Vector3 Closest(Bounds b, Vector3 p)
		{
			Vector3 lo = b.min, hi = b.max;
			return new Vector3(Math.Min(Math.Max(p.x, lo.x), hi.x), Math.Min(Math.Max(p.y, lo.y), hi.y), Math.Min(Math.Max(p.z, lo.z), hi.z));
		}

		// After a body moved: each pair of its colliders and another non-trigger collider whose bounds newly overlap gets OnCollisionEnter on both sides.
		internal static void Contacts(Rigidbody body)
		{
			List<Collider> all = Live(AllLayers);
			touching.RemoveWhere(p => !p.Item1 || !p.Item2);
			foreach (Collider mine in body.GetComponentsInChildren<Collider>())
			{
				// Trigger colliders are skipped here and below, so no OnTriggerEnter,
				// OnTriggerStay or OnTriggerExit message is ever sent, unlike Unity.
				if (mine.isTrigger || !mine.enabled || mine.attachedRigidbody != body) continue;
				Bounds a = mine.bounds;
				foreach (Collider other in all)
				{
					if (other.isTrigger || ignored.Contains((mine, other))) continue;
					Bounds b = other.bounds;
					Vector3 lo = Max(a.min, b.min), hi = Min(a.max, b.max);
					if (lo.x > hi.x || lo.y > hi.y || lo.z > hi.z) { touching.Remove((mine, other)); touching.Remove((other, mine)); continue; }
					Rigidbody rb = other.attachedRigidbody;
					if (rb == body || touching.Contains((mine, other))) continue;
					touching.Add((mine, other)); touching.Add((other, mine));
					Vector3 pen = hi - lo, ca = a.center, cb = b.center, n;
					if (pen.x <= pen.y && pen.x <= pen.z) n = new Vector3(ca.x >= cb.x ? 1 : -1, 0, 0);
					else if (pen.y <= pen.z) n = new Vector3(0, ca.y >= cb.y ? 1 : -1, 0);
					else n = new Vector3(0, 0, ca.z >= cb.z ? 1 : -1);
					Vector3 p = (lo + hi) * 0.5f, vb = rb != null ? rb.velocity : Vector3.zero;
					// Only OnCollisionEnter is sent, and the bodies are neither pushed apart nor
					// have their velocities changed; Unity also resolves the contact and sends
					// OnCollisionStay and OnCollisionExit.
					Send(mine, body, new Collision { collider = other, rigidbody = rb, relativeVelocity = vb - body.velocity, contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = mine, otherCollider = other } } });
					Send(other, rb, new Collision { collider = mine, rigidbody = body, relativeVelocity = body.velocity - vb, contacts = new[] { new ContactPoint { point = p, normal = -n, thisCollider = other, otherCollider = mine } } });
				}
			}
		}
		static void Send(Collider c, Rigidbody rb, Collision collision)
		{
			c.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
		}
		static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
	}
}
