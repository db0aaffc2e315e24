// Stand-in for Unity's colliders (Collider, Box/Sphere/Capsule, CharacterController, Collider2D): hold their shape; bounds come from the transform; a character controller's moves meet the scene's static colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		/// <summary>World-space box around the shape (at the transform's scale; rotation not applied).</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		protected Bounds WorldBox(Vector3 center, Vector3 size)
		{
			Vector3 s = transform.lossyScale;
			return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public override Bounds bounds => WorldBox(center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds => WorldBox(center, Vector3.one * radius * 2f);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		/// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
		public int direction = 1;

		public override Bounds bounds
		{
			get
			{
				Vector3 size = Vector3.one * radius * 2f;
				size[direction] = Mathf.Max(height, radius * 2f);
				return WorldBox(center, size);
			}
		}
	}

	[System.Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class ControllerColliderHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	/// <summary>Moves by axis (up/down first), stopping at the static colliders of the scene (no rigidbody, not a trigger,
	/// not another controller) as boxes; a box tilted off the vertical is a ramp, met only on its top face by a controller
	/// coming down (it rests on the face, whose normal the contact reports). Each contact sets the collision flags and is
	/// reported by OnControllerColliderHit.</summary>
	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;

		public CollisionFlags collisionFlags { get; private set; }
		public bool isGrounded => (collisionFlags & CollisionFlags.Below) != 0;

		public override Bounds bounds => WorldBox(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

		public CollisionFlags Move(Vector3 motion)
		{
			var hits = new List<ControllerColliderHit>();
			CollisionFlags flags = CollisionFlags.None;
			List<Collider> solids = Physics.Colliders().Where(c => !c.isTrigger && !(c is CharacterController) && c.attachedRigidbody == null && c.gameObject != gameObject).ToList();
			List<BoxCollider> ramps = solids.OfType<BoxCollider>().Where(c => Mathf.Abs(c.transform.up.y) < 0.999f).ToList();
			solids.RemoveAll(c => ramps.Contains(c));
			foreach (int axis in new[] { 1, 0, 2 })
			{
				if (motion[axis] == 0f) continue;
				Vector3 position = transform.position;
				position[axis] += motion[axis];
				transform.position = position;
				foreach (Collider solid in solids)
				{
					Bounds mine = bounds, other = solid.bounds;
					if (!Overlaps(mine, other)) continue;
					// back out of the solid along the axis moved on
					position[axis] += motion[axis] > 0f ? other.min[axis] - mine.max[axis] : other.max[axis] - mine.min[axis];
					transform.position = position;
					flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
					Vector3 normal = Vector3.zero;
					normal[axis] = motion[axis] > 0f ? -1f : 1f;
					hits.Add(new ControllerColliderHit { collider = solid, normal = normal, point = other.ClosestPoint(bounds.center) });
				}
				if (axis == 1 && motion.y < 0f)
				{
					foreach (BoxCollider ramp in ramps)
					{
						// the foot inside the ramp's box rises onto the top face, at the face's height under it
						Vector3 foot = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z), local = ramp.transform.InverseTransformPoint(foot) - ramp.center;
						if (Mathf.Abs(local.x) > ramp.size.x * 0.5f || Mathf.Abs(local.z) > ramp.size.z * 0.5f || Mathf.Abs(local.y) > ramp.size.y * 0.5f) continue;
						Vector3 up = ramp.transform.up, top = ramp.transform.TransformPoint(ramp.center + new Vector3(0f, ramp.size.y * 0.5f, 0f));
						float height = top.y - (up.x * (foot.x - top.x) + up.z * (foot.z - top.z)) / up.y;
						position.y += height - foot.y;
						transform.position = position;
						flags |= CollisionFlags.Below;
						hits.Add(new ControllerColliderHit { collider = ramp, normal = up, point = new Vector3(foot.x, height, foot.z) });
					}
				}
			}
			collisionFlags = flags;
			foreach (ControllerColliderHit hit in hits)
				gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
			return flags;
		}

		// Overlapping by more than touching.
		static bool Overlaps(Bounds a, Bounds b)
		{
			const float skin = 1e-4f;
			for (int i = 0; i < 3; i++)
				if (a.max[i] <= b.min[i] + skin || a.min[i] >= b.max[i] - skin) return false;
			return true;
		}
	}

	public class Collider2D : Component
	{
	}
}
