using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// The collider a rigidbody object gets (one of the kinds below).
	/// </summary>
	public class Collider : RuleObject
	{
		public bool isTrigger;
		public string center;
	}
}
