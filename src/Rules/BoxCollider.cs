/*
 * A box collider for a rules object, with its size kept as text.
 */
namespace Rules
{
	public class BoxCollider : Collider
	{
		public string size;
	}
}
