namespace Utilities.Objects
{
	/// <summary>
	/// How one scene gives way to the next: a cut, or behind the transition wipe.
	/// </summary>
	public enum TransitionType
	{
		Cut,
		Wipe
	}
}
