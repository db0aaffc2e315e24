/*
 * Five positions relative to an object: centre, front, back, above and below.
 */
namespace Rules
{
	public enum Direction
	{
		CENTER,
		FRONT,
		BACK,
		ABOVE,
		BELOW,
	}
}
