namespace PelreTor
{
	/// <summary>
	/// The player as the analytics services know them.
	/// </summary>
	public class User
	{
		public string Id;

		public User(string id)
		{
			Id = id;
		}
	}
}
