/*
 * Builds each accounts call as a ServiceRequest through the base class, and nothing is sent until
 * the caller runs Execute on it. The create and login calls pass a null session token, so only the
 * client headers go out. The identity, resolve, logout and profile calls carry the token from a
 * LoginResponse. Every body is an anonymous object whose property names become the JSON keys, with
 * null values included, and enums go as integers.
 */
using System.Collections.Specialized;

using online.client.bootstrap;
using online.common.services.accounts;
using online.common.services.social;

namespace online.client.services.accounts
{
	/// <summary>
	/// Accounts service: users are created, logged in by account secret, email or outside identity,
	/// linked to outside identities and resolved into one another.
	/// </summary>
	public class AccountsClient : ServiceClient, IAccountsClient
	{
		public AccountsClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		[System.Obsolete("use explicit signature with displayName")]
		public IServiceRequest LinkExternalIdentities(string sessionToken, ExternalAuthentication[] externalAuthentications)
		{
			// Forwards with a null displayName, which is still sent as a JSON null key.
			return LinkExternalIdentities(sessionToken, null, externalAuthentications);
		}

		public IServiceRequest<LoginResponse> CreateUser(string countryCode = null)
		{
			// Both displayName and externalAuthentications go out as JSON nulls here.
			return CreateUser(null, null, countryCode);
		}

		public IServiceRequest<LoginResponse> CreateUser(string displayName, ExternalAuthentication[] externalAuthentications, string countryCode = null)
		{
			// Serialized as {"displayName":…,"externalAuthentications":[…],"countryCode":…}, with
			// no session token passed.
			return Post<LoginResponse>("accounts/users", null, new { displayName, externalAuthentications, countryCode });
		}

		public IServiceRequest<LoginResponse> Login(string accountSecret, string countryCode = null)
		{
			return Post<LoginResponse>("accounts/login", null, new { accountSecret, countryCode });
		}

		public IServiceRequest<LoginResponse> LoginByEmail(string email, string password, string countryCode = null)
		{
			return Post<LoginResponse>("accounts/login/email", null, new { email, password, countryCode });
		}

		public IServiceRequest<LinkExternalIdentityResponse> LinkExternalIdentities(string sessionToken, string displayName, ExternalAuthentication[] externalAuthentications)
		{
			return Post<LinkExternalIdentityResponse>("accounts/me/identities", sessionToken, new { displayName, externalAuthentications });
		}

		public IServiceRequest UnLinkExternalIdentities(string sessionToken, ExternalIdentity[] externalIdentities)
		{
			// Returned through the untyped interface. ServiceRequest reads the reply body as JSON
			// only when a typed success handler is set.
			return Post<object>("accounts/me/identities/unlink", sessionToken, new { externalIdentities });
		}

		public IServiceRequest<ResolveAccountResponse> ResolveAccount(string sessionToken, string email, string password, string serverUserId, ExternalAuthentication externalAuth, AccountResolveType resolveType)
		{
			return Post<ResolveAccountResponse>("accounts/resolve", sessionToken, new { email, password, serverUserId, externalAuth, resolveType });
		}

		public IServiceRequest<LoginResponse> LoginWithExternalIdentityProvider(ExternalIdentityProvider identityProvider, string externalUserId, string authToken, bool createAccountIfNotExists = false, string countryCode = null)
		{
			// The parameter goes out under the JSON key provider, not identityProvider.
			// createAccountIfNotExists is always sent and is false by default.
			return Post<LoginResponse>("accounts/login/external", null, new { provider = identityProvider, externalUserId, authToken, createAccountIfNotExists, countryCode });
		}

		public IServiceRequest<LoginResponse> ResolveLoginWithExternalIdentityProvider(ExternalIdentityProvider provider, string externalUserId, string authToken, string accountSecret, string countryCode = null)
		{
			return Post<LoginResponse>("accounts/login/external/resolve", null, new { provider, externalUserId, authToken, accountSecret, countryCode });
		}

		public IServiceRequest Logout(string sessionToken)
		{
			// Post turns a null body into an empty object, so the request carries {}.
			return Post<object>("accounts/logout", sessionToken, null);
		}

		public IServiceRequest UpdateMe(string sessionToken, UpdateMeRequest req)
		{
			return Post<object>("accounts/me", sessionToken, req);
		}
	}
}
