// Stand-in for Unity's Physics and Physics2D queries: the physics world is the scene's enabled colliders taken as boxes (their bounds); casts and overlaps meet them, the frame loop raises trigger messages between them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform => collider != null ? collider.transform : null;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = Cast(new Ray(origin, direction), 0f, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers);
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask).ToArray();
		public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => Cast(ray, radius, maxDistance, layerMask).Any();
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Cast(new Ray(start, end - start), 0f, (end - start).magnitude, layerMask).Any();

		// The colliders taking part: enabled, on live active objects of the loaded scenes.
		internal static IEnumerable<Collider> Colliders() =>
			Object.s_all.OfType<Collider>().Where(c => c.enabled && !c.m_destroyed && c.gameObject.activeInHierarchy).ToList();

		static bool InMask(Collider c, int layerMask) => ((1 << c.gameObject.layer) & layerMask) != 0;

		// Hits of a ray (a sphere of radius: the boxes grown by it) within maxDistance; a box the ray starts in is not met.
		static IEnumerable<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask)
		{
			foreach (Collider c in Colliders())
			{
				if (!InMask(c, layerMask)) continue;
				Bounds box = c.bounds;
				box.Expand(radius * 2f);
				if (box.Contains(ray.origin) || !box.IntersectRay(ray, out float distance) || distance > maxDistance) continue;
				Vector3 point = ray.GetPoint(distance);
				yield return new RaycastHit { point = point, distance = distance, collider = c };
			}
		}

		// Each frame, as the physics step does: every awake rigidbody moves by its velocity (gravity added when it uses
		// gravity), along the axes its constraints leave free.
		internal static void StepBodies(float deltaTime)
		{
			foreach (Rigidbody body in Object.s_all.OfType<Rigidbody>().Where(b => !b.isKinematic && !b.m_destroyed && b.gameObject.activeInHierarchy).ToList())
			{
				if (body.useGravity) body.velocity += gravity * deltaTime;
				Vector3 move = body.velocity * deltaTime;
				if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0) move.x = 0f;
				if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0) move.y = 0f;
				if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0) move.z = 0f;
				body.transform.position += move;
			}
		}

		static readonly HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

		// Each frame, as the physics step does: OnTriggerEnter, OnTriggerStay and OnTriggerExit to both objects of each
		// trigger overlapping another collider, where one of the two has a rigidbody or is a character controller.
		internal static void StepTriggers()
		{
			List<Collider> all = Colliders().ToList();
			var now = new HashSet<(Collider, Collider)>();
			foreach (Collider t in all)
			{
				if (!t.isTrigger) continue;
				foreach (Collider o in all)
				{
					// two triggers make one pair, taken in the same order every frame
					if (o.gameObject == t.gameObject || (o.isTrigger && o.GetInstanceID() < t.GetInstanceID())) continue;
					if (!(Moving(t) || Moving(o)) || !t.bounds.Intersects(o.bounds)) continue;
					now.Add((t, o));
				}
			}
			foreach (var pair in now)
				Send(pair, s_touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			// a pair that ended because one of them was disabled or destroyed gets no exit, as in Unity
			foreach (var pair in s_touching.Where(p => !now.Contains(p) && all.Contains(p.Item1) && all.Contains(p.Item2)).ToList())
				Send(pair, "OnTriggerExit");
			s_touching.Clear();
			s_touching.UnionWith(now);
		}

		static bool Moving(Collider c) => c is CharacterController || c.attachedRigidbody != null;

		static void Send((Collider, Collider) pair, string message)
		{
			if (pair.Item1) pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
			if (pair.Item1 && pair.Item2) pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
		}

		internal static void Reset() { s_touching.Clear(); }
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) => null;
	}

	/// <summary>Real frustum maths for a camera's view.</summary>
	public static class GeometryUtility
	{
		/// <summary>Left, right, bottom, top, near, far; normals point into the view.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
			float n = camera.nearClipPlane, fa = camera.farClipPlane;
			var planes = new Plane[6];
			if (camera.orthographic)
			{
				float hh = camera.orthographicSize, hw = hh * camera.aspect;
				planes[0] = new Plane(r, p - r * hw);
				planes[1] = new Plane(-r, p + r * hw);
				planes[2] = new Plane(u, p - u * hh);
				planes[3] = new Plane(-u, p + u * hh);
			}
			else
			{
				float hh = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f), hw = hh * camera.aspect;
				planes[0] = new Plane(Vector3.Cross(u, f + r * -hw), p);
				planes[1] = new Plane(Vector3.Cross(f + r * hw, u), p);
				planes[2] = new Plane(Vector3.Cross(f + u * -hh, r), p);
				planes[3] = new Plane(Vector3.Cross(r, f + u * hh), p);
			}
			planes[4] = new Plane(f, p + f * n);
			planes[5] = new Plane(-f, p + f * fa);
			return planes;
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane pl in planes)
			{
				Vector3 nrm = pl.normal;
				float reach = e.x * Mathf.Abs(nrm.x) + e.y * Mathf.Abs(nrm.y) + e.z * Mathf.Abs(nrm.z);
				if (pl.GetDistanceToPoint(c) + reach < 0f) return false;
			}
			return true;
		}
	}
}
