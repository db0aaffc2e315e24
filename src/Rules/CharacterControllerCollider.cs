namespace Rules
{
	/// <summary>
	/// A character moved by a character controller: it gets no collider of its own.
	/// </summary>
	public class CharacterControllerCollider : Collider
	{
	}
}
