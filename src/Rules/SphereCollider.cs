/*
 * A Collider in the rules data whose size is one radius.
 */
namespace Rules
{
	public class SphereCollider : Collider
	{
		public float radius;
	}
}
