namespace online.common.services.social
{
	/// <summary>
	/// The server user ids of the user's friends.
	/// </summary>
	public class FriendsListResponse
	{
		public string[] friendUserIds;
	}
}
