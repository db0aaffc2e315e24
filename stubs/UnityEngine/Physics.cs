// Stand-in for Unity's Physics and Physics2D queries: no physics world exists here, so every cast and overlap finds nothing.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction) => false;
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => false;
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Miss(out hitInfo);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Miss(out hitInfo);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Miss(out hitInfo);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Miss(out hitInfo);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Miss(out hitInfo);
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => new RaycastHit[0];
		public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => false;
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) => Miss(out hitInfo);
		public static bool Linecast(Vector3 start, Vector3 end) => false;
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => false;
		public static Collider[] OverlapSphere(Vector3 position, float radius) => new Collider[0];
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => new Collider[0];
		public static void IgnoreCollision(Collider a, Collider b) { }
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) { }

		static bool Miss(out RaycastHit hit) { hit = default(RaycastHit); return false; }
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point) => null;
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
