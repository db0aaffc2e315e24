using System.Collections.Specialized;

using online.client.bootstrap;
using online.common;
using online.common.services.healthcheck;

namespace online.client.services.healthcheck
{
	public class HealthCheckClient : ServiceClient, IHealthCheckClient
	{
		public HealthCheckClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		/// <summary>
		/// The type and version asked about are sent in the query, so any client may ask about
		/// another one.
		/// </summary>
		public IServiceRequest<HealthCheckResponse> CheckServerHealth(ClientType clientType, string clientVersion)
		{
			return Get<HealthCheckResponse>("healthcheck", null, "clientType", ((int)clientType).ToString(), "clientVersion", clientVersion);
		}
	}
}
