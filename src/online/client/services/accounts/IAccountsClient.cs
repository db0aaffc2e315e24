using online.common.services.accounts;
using online.common.services.social;

namespace online.client.services.accounts
{
	/// <summary>
	/// Every call builds a request object; nothing is sent until Execute is called on it.
	/// </summary>
	public interface IAccountsClient
	{
		/// <summary>
		/// Link external identities
		/// </summary>
		/// <param name="sessionToken">Session Token</param>
		/// <param name="externalAuthentications">contained external identities and access tokens</param>
		/// <returns>server response object</returns>
		#region OBSOLETE
		[System.Obsolete("use explicit signature with displayName")]
		#endregion
		bootstrap.IServiceRequest LinkExternalIdentities( string sessionToken, ExternalAuthentication[] externalAuthentications);

		/// <summary>
		/// Create new user
		/// </summary>
		/// <param name="countryCode">2 letter country code, use null for unknown</param>
		/// <returns>created user</returns>
		bootstrap.IServiceRequest<LoginResponse> CreateUser(string countryCode = null);

		/// <summary>
		/// Create new user
		/// </summary>
		/// <param name="externalAuthentications">Linked external identities</param>
		/// <param name="countryCode">2 letter country code, use null for unknown</param>
		/// <returns>created user</returns>
		bootstrap.IServiceRequest<LoginResponse> CreateUser(string displayName, ExternalAuthentication[] externalAuthentications, string countryCode = null);

		/// <summary>
		/// Login
		/// </summary>
		/// <returns>LoginResponse with User and</returns>
		/// <param name="accountSecret">Account secret</param>
		/// <param name="countryCode">2 letter country code, use null for unknown</param>
		bootstrap.IServiceRequest<LoginResponse> Login(string accountSecret, string countryCode = null);

		/// <summary>
		/// Email and password are expected within the length limits in Constraints; out-of-range
		/// values map to the Form validation codes.
		/// </summary>
		bootstrap.IServiceRequest<LoginResponse> LoginByEmail(string email, string password, string countryCode = null);

		/// <summary>
		/// Link external identities
		/// </summary>
		/// <param name="sessionToken">Session Token</param>
		/// <param name="externalAuthentications">contained external identities and access tokens</param>
		/// <returns>server response object</returns>
		bootstrap.IServiceRequest<LinkExternalIdentityResponse> LinkExternalIdentities( string sessionToken, string displayName, ExternalAuthentication[] externalAuthentications);


		// Unlink external identities
		/// <summary>
		/// Unlink external identities
		/// </summary>
		/// <param name="externalIdentities">list of external identities to unlink, only require provider and uid</param>
		bootstrap.IServiceRequest UnLinkExternalIdentities(string sessionToken, ExternalIdentity[] externalIdentities);



		/// <summary>
		/// Resolve a user account
		/// </summary>
		/// <param name="sessionToken">Session Token</param>
		/// <param name="email">email query, can be null if externalAuth is defined</param>
		/// <param name="password">password query, can be null if externalAuth is defined</param>
		/// <param name="serverUserId">server user id query, can be null if email and password or externalAuth is defined</param>
		/// <param name="externalAuth"> external auth query, can be null if email and password or serverUserId is defined</param>
		/// <param name="resolveType">destination of resulting resolved user</param>
		bootstrap.IServiceRequest<ResolveAccountResponse> ResolveAccount(string sessionToken, string email, string password, string serverUserId, ExternalAuthentication externalAuth, AccountResolveType resolveType);


		/// <summary>
		/// Login with third party identity provider
		/// </summary>
		/// <param name="identityProvider">provider</param>
		/// <param name="externalUserId">uid</param>
		/// <param name="authToken">access token associated with uid</param>
		/// <param name="createAccountIfNotExists">create account if not exists?</param>
		/// <param name="countryCode">2 letter country code, use null for unknown</param>
		bootstrap.IServiceRequest<LoginResponse> LoginWithExternalIdentityProvider(ExternalIdentityProvider identityProvider, string externalUserId, string authToken, bool createAccountIfNotExists = false, string countryCode = null);

		/// <summary>
		/// Login with third party identity provider and resolve account of accountSecret to external login,
		/// Unresolvable external accounts will be discarded in favor to login account
		/// </summary>
		/// <param name="provider">provider</param>
		/// <param name="externalUserId">uid</param>
		/// <param name="authToken">access token associated with uid</param>
		/// <param name="accountSecret">account secret</param>
		/// <param name="countryCode">2 letter country code, use null for unknown</param>
		bootstrap.IServiceRequest<LoginResponse> ResolveLoginWithExternalIdentityProvider(ExternalIdentityProvider provider, string externalUserId, string authToken, string accountSecret, string countryCode = null);

		/// <summary>
		/// Logout
		/// </summary>
		/// <returns>server response</returns>
		/// <param name="sessionToken">Session Token</param>
		bootstrap.IServiceRequest Logout(string sessionToken);

		/// <summary>
		/// Update the session member changeable user profile
		/// </summary>
		/// <param name="sessionToken">Session Token</param>
		/// <param name="req">change profile request</param>
		bootstrap.IServiceRequest UpdateMe(string sessionToken, UpdateMeRequest req);
	}
}
