namespace Rules
{
	/// <summary>
	/// The extra time a kind of character adds to a mission's best possible time.
	/// </summary>
	public class CharacterScore
	{
		public string character;
		public float extraTime;
	}
}
