/*
 * How a definition's object is moved: by character controller or by rigidbody.
 */
namespace Rules
{
	public enum MovementType
	{
		CHARACTER_CONTROLLER,
		RIGIDBODY,
	}
}
