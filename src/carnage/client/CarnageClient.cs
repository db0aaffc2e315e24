/*
 * Builds one client for each online service from a shared http provider, base url and header
 * collection carrying the client type and version. Callers use most services through the readonly
 * fields directly; only product key redemption is wrapped, with its result raised as events.
 * SetPerCallAuthenticator should come before RedeemProductKey, since redemption passes whatever
 * authenticator is stored, null if none was set.
 */
using System;
using System.Collections.Specialized;

using online.client.bootstrap;
using online.client.services.accounts;
using online.client.services.datastore;
using online.client.services.healthcheck;
using online.client.services.leaderboards;
using online.client.services.matches;
using online.client.services.productkey;
using online.client.services.social;
using online.client.services.tournaments;
using online.common;
using online.common.services.productkey;

namespace carnage.client
{
	/// <summary>
	/// The game's client of the online services: one client per service, all sending through the
	/// same http provider with this game's client headers. Product key redemption reports through
	/// the two events, acting for the per-call authenticator last set.
	/// </summary>
	public class CarnageClient
	{
		public readonly IAccountsClient Accounts;
		public readonly IDatastoreClient Datastore;
		public readonly IHealthCheckClient HealthCheck;
		public readonly ILeaderboardsClient Leaderboards;
		public readonly IMatchesClient Matches;
		public readonly IProductKeyClient ProductKeys;
		public readonly ISocialClient Social;
		public readonly ITournamentsClient Tournaments;

		public event Action<RedeemProductKeyResponse> OnRedeemProductKeySucceeded;
		public event Action<ApplicationCode> OnRedeemProductKeyFailed;

		private Authenticator m_authenticator;

		public CarnageClient(IHttpProvider http, string baseUrl, ClientType clientType, string clientVersion)
		{
			NameValueCollection clientHeaders = new NameValueCollection();
			// The client type is sent as its integer value in decimal text.
			clientHeaders[Headers.XClientType] = ((int)clientType).ToString();
			clientHeaders[Headers.XClientVersion] = clientVersion;

			// All eight service clients receive the same header collection instance.
			Accounts = new AccountsClient(http, baseUrl, clientHeaders);
			Datastore = new DatastoreClient(http, baseUrl, clientHeaders);
			HealthCheck = new HealthCheckClient(http, baseUrl, clientHeaders);
			Leaderboards = new LeaderboardsClient(http, baseUrl, clientHeaders);
			Matches = new MatchesClient(http, baseUrl, clientHeaders);
			ProductKeys = new ProductKeyClient(http, baseUrl, clientHeaders);
			Social = new SocialClient(http, baseUrl, clientHeaders);
			Tournaments = new TournamentsClient(http, baseUrl, clientHeaders);
		}

		public void SetPerCallAuthenticator(Headers.ExternalAuthProvider provider, string uid, string token)
		{
			// Replaces any earlier authenticator for later redemptions; requests already sent keep
			// the object they were given.
			m_authenticator = new Authenticator { provider = provider, uid = uid, token = token };
		}

		public void RedeemProductKey(string productKey)
		{
			// Both handlers are attached before Execute starts the request.
			ProductKeys.RedeemProductKey(m_authenticator, productKey)
				.WithSuccessHandler(OnRedeemed)
				.WithFailureHandler(OnRedeemFailed)
				.Execute();
		}

		private void OnRedeemed(RedeemProductKeyResponse response)
		{
			// With no subscribers, the response is dropped.
			if (OnRedeemProductKeySucceeded != null)
			{
				OnRedeemProductKeySucceeded(response);
			}
		}

		private bool OnRedeemFailed(IRequestInfo failedRequest, int reason, string description)
		{
			if (OnRedeemProductKeyFailed != null)
			{
				// The reason is cast straight to ApplicationCode, so a number with no matching
				// member still arrives unchanged.
				OnRedeemProductKeyFailed((ApplicationCode)reason);
			}
			return true;
		}
	}
}
