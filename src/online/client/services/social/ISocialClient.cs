using online.common.services.social;

namespace online.client.services.social
{
	/// <summary>
	/// ReportFriends returns the computed list, so a separate GetFriends call is not needed after
	/// it.
	/// </summary>
	public interface ISocialClient
	{
		/// <summary>
		/// Report the player's external social friends 
		/// </summary>
		/// <returns>The user's computed friends list.</returns>
		/// <param name="sessionToken">Session token.</param>
		/// <param name="friends">Friend_details.</param>
		bootstrap.IServiceRequest<FriendsListResponse> ReportFriends(string sessionToken, ExternalIdentity[] friends);

		/// <summary>
		/// Gets the user's friends.
		/// </summary>
		/// <returns>Friends list response.</returns>
		/// <param name="sessionToken">Session token.</param>
		bootstrap.IServiceRequest<FriendsListResponse> GetFriends(string sessionToken);
	}
}
