/*
 * A capsule collider for a rules object, with radius and height.
 */
namespace Rules
{
	public class CapsuleCollider : Collider
	{
		public float radius;
		public float height;
	}
}
