// Stand-in for Unity's physics and navigation, plainly: colliders are boxes around their shape; Raycast,
// CapsuleCast and OverlapSphere test those boxes with layer masks; trigger messages fire between a rigidbody's
// colliders and trigger colliders; a rigidbody moves by its velocity with gravity and drag and rests on static solid
// colliders (bodies do not stack; two that overlap are pushed apart sideways). As in Unity, a ray or cast does not
// see a collider its start lies inside. NavMeshAgent walks straight to its destination at its speed while static
// ground is under it. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Acceleration, Impulse, VelocityChange }
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
	[Flags]
	public enum RigidbodyConstraints { FreezeRotationX = 16, FreezeRotationZ = 64 }

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collider : Component
	{
		/// <summary>Every collider made (the physics scene); destroyed ones are dropped as they are met.</summary>
		internal static readonly List<Collider> all = new List<Collider>();
		public Collider() { all.Add(this); }
		public bool enabled = true;
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		protected virtual Vector3 LocalSize { get { return Vector3.one; } }
		protected virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		public Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(transform.lossyScale, LocalSize);
				return new Bounds(transform.TransformPoint(LocalCenter), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
		internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		protected override Vector3 LocalSize { get { return size; } }
		protected override Vector3 LocalCenter { get { return center; } }
	}
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		protected override Vector3 LocalSize { get { return Vector3.one * radius * 2; } }
		protected override Vector3 LocalCenter { get { return center; } }
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		public int direction = 1;
		protected override Vector3 LocalSize
		{
			get { Vector3 s = Vector3.one * radius * 2; s[direction] = Math.Max(height, radius * 2); return s; }
		}
		protected override Vector3 LocalCenter { get { return center; } }
	}

	public class Rigidbody : Component
	{
		internal static readonly List<Rigidbody> all = new List<Rigidbody>();
		public Rigidbody() { all.Add(this); }
		public Vector3 velocity, angularVelocity;
		public bool isKinematic, useGravity = true;
		public float mass = 1, drag;
		public RigidbodyConstraints constraints;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.VelocityChange) velocity += force;
			else if (mode == ForceMode.Impulse) velocity += force / mass;
			else if (mode == ForceMode.Acceleration) velocity += force * Time.fixedDeltaTime;
			else velocity += force / mass * Time.fixedDeltaTime;
		}
		/// <summary>
		/// The rotation is set at once; in Unity MoveRotation on a body is applied during the next
		/// physics step.
		/// </summary>
		public void MoveRotation(Quaternion r) { transform.rotation = r; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public const int DefaultRaycastLayers = -5;
		static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		static Physics() { Engine.onFixedUpdate += Simulate; Engine.onReset += () => { touching.Clear(); Collider.all.Clear(); Rigidbody.all.Clear(); }; }

		static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction triggers)
		{
			// UseGlobal counts as Ignore here, so queries skip triggers by default; in Unity
			// UseGlobal follows Physics.queriesHitTriggers, which is true by default.
			return Live().Where(c => (mask & 1 << c.gameObject.layer) != 0 && (!c.isTrigger || triggers == QueryTriggerInteraction.Collide));
		}

		static List<Collider> Live()
		{
			Collider.all.RemoveAll(c => c.destroyed);
			return Collider.all.Where(c => c.Live).ToList();
		}

		// Slab test of a ray against a box; returns the entry distance. A ray starting inside the box misses it.
		static bool Hit(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			float tmin = 0, tmax = float.MaxValue;
			normal = -dir;
			distance = 0;
			if (Overlap(b, new Bounds(origin, Vector3.zero))) return false;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dir[i]) < 1e-8f)
				{
					if (origin[i] < b.min[i] || origin[i] > b.max[i]) return false;
					continue;
				}
				float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
				Vector3 n = Vector3.zero;
				n[i] = t1 < t2 ? -1 : 1;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tmin) { tmin = t1; normal = n; }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			distance = tmin;
			return true;
		}

		static bool Cast(Vector3 origin, Vector3 direction, float grow, out RaycastHit hit, float maxDistance, int mask, QueryTriggerInteraction triggers)
		{
			hit = new RaycastHit();
			Vector3 dir = direction.normalized;
			float best = maxDistance;
			foreach (Collider c in Colliders(mask, triggers))
			{
				Bounds b = c.bounds;
				b.extents += Vector3.one * grow;
				float d; Vector3 n;
				if (Hit(b, origin, dir, out d, out n) && d <= best)
				{
					best = d;
					hit = new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = n };
				}
			}
			return hit.collider != null;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction triggers = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, 0, out hit, maxDistance, layerMask, triggers);
		}
		/// <summary>Sweeps the capsule's two end spheres as grown boxes and takes the nearer hit.</summary>
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit a, b;
			bool ha = Cast(point1, direction, radius, out a, maxDistance, layerMask, QueryTriggerInteraction.Ignore);
			bool hb = Cast(point2, direction, radius, out b, maxDistance, layerMask, QueryTriggerInteraction.Ignore);
			hit = ha && (!hb || a.distance <= b.distance) ? a : b;
			return ha || hb;
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
		{
			return Colliders(layerMask, QueryTriggerInteraction.Collide).Where(c =>
			{
				Bounds b = c.bounds;
				Vector3 closest = Vector3.Max(b.min, Vector3.Min(b.max, position));
				return (closest - position).sqrMagnitude <= radius * radius;
			}).ToArray();
		}

		/// <summary>Whether a static solid collider (one without a rigidbody, as a baked nav mesh has) lies under the
		/// point, its top at most depth below it.</summary>
		internal static bool OnStaticGround(Vector3 feet, float depth)
		{
			return Live().Any(c => !c.isTrigger && c.attachedRigidbody == null && feet.x >= c.bounds.min.x && feet.x <= c.bounds.max.x
				&& feet.z >= c.bounds.min.z && feet.z <= c.bounds.max.z && c.bounds.max.y <= feet.y + 0.25f && c.bounds.max.y >= feet.y - depth);
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			for (int i = 0; i < 3; i++)
				if (a.max[i] < b.min[i] || b.max[i] < a.min[i]) return false;
			return true;
		}

		static void Simulate()
		{
			Collider[] all = Live().ToArray();
			Rigidbody.all.RemoveAll(r => r.destroyed);
			foreach (Rigidbody rb in Rigidbody.all.ToArray())
			{
				if (!rb.gameObject.activeInHierarchy) continue;
				if (rb.isKinematic) continue;
				if (rb.useGravity) rb.velocity += gravity * Time.fixedDeltaTime;
				if (rb.drag > 0) rb.velocity *= Math.Max(0, 1 - rb.drag * Time.fixedDeltaTime);
				Vector3 next = rb.transform.position + rb.velocity * Time.fixedDeltaTime;
				Collider[] own = rb.GetComponentsInChildren<Collider>();
				foreach (Collider own1 in own.Where(c => !c.isTrigger))
				{
					Bounds moved = own1.bounds;
					moved.center += next - rb.transform.position;
					foreach (Collider solid in all.Where(c => !c.isTrigger && !own.Contains(c) && c.attachedRigidbody == null))
					{
						Bounds s = solid.bounds;
						if (rb.velocity.y <= 0 && Overlap(moved, s) && own1.bounds.min.y >= s.max.y - 0.05f)
						{
							next.y += s.max.y - moved.min.y;
							rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
						}
					}
				}
				rb.transform.position = next;
			}
			Separate();
			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (Collider trigger in all.Where(c => c.isTrigger))
				foreach (Collider other in all)
					if (other != trigger && other.gameObject != trigger.gameObject && (other.attachedRigidbody != null || trigger.attachedRigidbody != null)
						&& Overlap(trigger.bounds, other.bounds))
						now.Add(new KeyValuePair<Collider, Collider>(trigger, other));
			foreach (KeyValuePair<Collider, Collider> p in now)
			{
				string message = touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
				Send(p.Key, p.Value, message);
				Send(p.Value, p.Key, message);
			}
			foreach (KeyValuePair<Collider, Collider> p in touching.Where(p => !now.Contains(p)).ToList())
			{
				if (p.Key.Live && p.Value.Live) { Send(p.Key, p.Value, "OnTriggerExit"); Send(p.Value, p.Key, "OnTriggerExit"); }
			}
			touching.Clear();
			touching.UnionWith(now);
		}

		/// <summary>Bodies do not stay inside one another: each step, two moving bodies whose solid colliders overlap are
		/// pushed apart sideways a little (along the line between them, or along x when one stands on the other's spot).</summary>
		static void Separate()
		{
			Rigidbody[] bodies = Rigidbody.all.Where(r => r.gameObject.activeInHierarchy && !r.isKinematic).ToArray();
			Collider[] solids = bodies.Select(r => r.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.Live && !c.isTrigger)).ToArray();
			for (int i = 0; i < bodies.Length; i++)
				for (int j = i + 1; j < bodies.Length; j++)
				{
					Collider a = solids[i], b = solids[j];
					if (a == null || b == null || !Overlap(a.bounds, b.bounds)) continue;
					Vector3 apart = b.bounds.center - a.bounds.center;
					apart.y = 0;
					Vector3 push = (apart.sqrMagnitude < 1e-6f ? Vector3.right : apart.normalized) * 0.05f;
					bodies[i].transform.position -= push;
					bodies[j].transform.position += push;
				}
		}

		static void Send(Collider to, Collider other, string message)
		{
			if (!to.Live || !other.Live) return;
			// Messages go only to behaviours on the collider's own object; Unity also sends them
			// to the object that holds the attached rigidbody.
			foreach (MonoBehaviour b in to.GetComponents<MonoBehaviour>())
				if (b.enabled && !b.destroyed) Engine.Call(b, message, other);
		}
	}
}

namespace UnityEngine.AI
{
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f, stoppingDistance, radius = 0.5f;
		public bool updateRotation = true, updatePosition = true;
		bool pathSet;
		Vector3 target;
		public Vector3 velocity { get; set; }
		/// <summary>On the mesh while enabled with static ground at most half a unit under its feet.</summary>
		public bool isOnNavMesh { get { return enabled && gameObject.activeInHierarchy && Physics.OnStaticGround(transform.position, 0.5f); } }
		static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0, v.z); }
		public bool SetDestination(Vector3 p) { if (!isOnNavMesh) return false; target = p; pathSet = true; return true; }
		public void ResetPath() { pathSet = false; velocity = Vector3.zero; }
		public bool Warp(Vector3 p) { transform.position = p; pathSet = false; return true; }

		void Update()
		{
			if (!pathSet || !isOnNavMesh) { velocity = Vector3.zero; return; }
			Vector3 to = Flat(target) - Flat(transform.position);
			if (to.magnitude <= Math.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; return; }
			Vector3 step = Vector3.ClampMagnitude(to, speed * Time.deltaTime);
			velocity = to.normalized * speed;
			if (updatePosition) transform.position += step;
			if (updateRotation) transform.rotation = Quaternion.LookRotation(to);
		}
	}
}
