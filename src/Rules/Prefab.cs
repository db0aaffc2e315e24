namespace Rules
{
	/// <summary>
	/// A level piece, by its asset path.
	/// </summary>
	public class Prefab
	{
		public string reference;
	}
}
