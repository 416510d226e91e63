// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Colliders, a plain falling Rigidbody, Physics queries as plain geometry over active colliders,
// and the Camera with identity-ish maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		/// <summary>World bounds (a box from the size and the transform; rotation ignored).</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal bool Live { get { return !isDestroyed && gameObjectField.activeInHierarchy; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(Vector3.zero), Vector3.Scale(size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
			}
		}
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(Vector3.zero), new Vector3(r, r, r) * 2f);
			}
		}
	}

	/// <summary>A plain body: gravity, drag, and landing on the top of other colliders (OnCollisionEnter to both).</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public float drag { get; set; }
		[NonSerialized] internal HashSet<Collider> touching = new HashSet<Collider>();
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
	}

	public struct Ray
	{
		public Vector3 origin { get; set; }
		Vector3 dir;
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
	}

	public struct RaycastHit
	{
		Collider hitCollider;
		public RaycastHit(Collider collider, Vector3 point, float distance)
		{
			hitCollider = collider; this.point = point; this.distance = distance;
		}
		public Collider collider { get { return hitCollider; } }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (Object o in Engine.FindAll(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
			}
		}

		/// <summary>Ray against an axis-aligned box: the entry distance within [0, max].</summary>
		internal static bool RayBox(Vector3 o, Vector3 d, Bounds b, float max, out float t)
		{
			double tmin = 0, tmax = max;
			Vector3 mn = b.min, mx = b.max;
			for (int i = 0; i < 3; i++)
			{
				double oi = o[i], di = d[i];
				if (Math.Abs(di) < 1e-9)
				{
					if (oi < mn[i] || oi > mx[i]) { t = 0; return false; }
					continue;
				}
				double t1 = (mn[i] - oi) / di, t2 = (mx[i] - oi) / di;
				if (t1 > t2) { double s = t1; t1 = t2; t2 = s; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) { t = 0; return false; }
			}
			t = (float)tmin;
			return true;
		}

		/// <summary>Every hit along the ray, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return SphereCastAll(ray.origin, 0f, ray.direction, maxDistance, layerMask);
		}

		/// <summary>A sphere swept along the direction: colliders whose bounds, grown by the radius, the path meets; nearest first.</summary>
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = direction.normalized;
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				b.extents += new Vector3(radius, radius, radius);
				float t;
				if (RayBox(origin, d, b, maxDistance, out t)) hits.Add(new RaycastHit(c, origin + d * t, t));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		/// <summary>Moves the bodies one frame: gravity, drag, landing on the top of other colliders.</summary>
		internal static void StepBodies(float dt)
		{
			if (dt <= 0) return;
			List<Object> bodies = Engine.FindAll(typeof(Rigidbody));
			if (bodies.Count == 0) return;
			List<Collider> others = new List<Collider>(Colliders(~0));
			foreach (Object o in bodies)
			{
				Rigidbody rb = (Rigidbody)o;
				if (rb.isDestroyed) continue;
				Vector3 v = rb.velocity;
				v += gravity * dt;
				v *= 1f / (1f + rb.drag * dt);
				Collider own = rb.GetComponent<Collider>();
				Bounds before = own != null ? own.bounds : new Bounds(rb.transform.position, Vector3.zero);
				rb.transform.position += v * dt;
				rb.velocity = v;
				if (own == null || !own.Live || own.isTrigger) continue;
				Bounds after = own.bounds;
				HashSet<Collider> now = new HashSet<Collider>();
				foreach (Collider other in others)
				{
					if (other.gameObject == rb.gameObject || other.isTrigger || !other.Live) continue;
					Rigidbody otherBody = other.attachedRigidbody;
					if (otherBody != null) continue;
					Bounds ob = other.bounds;
					bool overlapXZ = after.max.x >= ob.min.x && after.min.x <= ob.max.x && after.max.z >= ob.min.z && after.min.z <= ob.max.z;
					if (!overlapXZ) continue;
					bool resting = rb.touching.Contains(other) && Math.Abs(after.min.y - ob.max.y) < 1e-3f;
					bool landing = before.min.y >= ob.max.y - 1e-3f && after.min.y < ob.max.y;
					if (!landing && !resting) continue;
					Vector3 p = rb.transform.position;
					p.y += ob.max.y - after.min.y;
					rb.transform.position = p;
					Vector3 rel = rb.velocity;
					rb.velocity = new Vector3(rel.x, Math.Max(0, rel.y), rel.z);
					now.Add(other);
					if (!rb.touching.Contains(other))
					{
						Engine.SendCollision(rb.gameObject, new Collision { collider = other });
						Engine.SendCollision(other.gameObject, new Collision { collider = own });
					}
				}
				rb.touching = now;
			}
		}
	}

	/// <summary>
	/// A camera with identity-ish plain maths: screen x/y are world x/y; a screen z is the distance
	/// in front of the camera (world z = camera z + screen z). Rays go along +z.
	/// </summary>
	public class Camera : Behaviour
	{
		/// <summary>The first active, enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in Engine.FindAll(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public float orthographicSize { get; set; } = 10f;
		/// <summary>Screen width over height unless set.</summary>
		public float aspect
		{
			get { return aspectSet ?? (float)Screen.width / Screen.height; }
			set { aspectSet = value; }
		}
		float? aspectSet;

		public Vector3 WorldToScreenPoint(Vector3 p) { return new Vector3(p.x, p.y, p.z - transform.position.z); }
		/// <summary>A ray from the screen point on the camera's plane, looking along +z.</summary>
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(new Vector3(p.x, p.y, transform.position.z), Vector3.forward); }
	}
}
