namespace Rules
{
	/// <summary>
	/// A localisation id.
	/// </summary>
	public class LocString
	{
		public string id;
	}
}
