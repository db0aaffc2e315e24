/*
 * Reports the user's outside friends and reads back the friend list, both on social/friends with
 * the session token.
 */
using System.Collections.Specialized;

using online.client.bootstrap;
using online.common.services.social;

namespace online.client.services.social
{
	public class SocialClient : ServiceClient, ISocialClient
	{
		public SocialClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		public IServiceRequest<FriendsListResponse> ReportFriends(string sessionToken, ExternalIdentity[] friends)
		{
			// The identities go out as {"friends":[…]}, and the reply is read as a friend list.
			return Post<FriendsListResponse>("social/friends", sessionToken, new { friends });
		}

		public IServiceRequest<FriendsListResponse> GetFriends(string sessionToken)
		{
			return Get<FriendsListResponse>("social/friends", sessionToken);
		}
	}
}
