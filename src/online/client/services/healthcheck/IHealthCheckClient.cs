using online.common;
using online.common.services.healthcheck;

namespace online.client.services.healthcheck
{
	/// <summary>
	/// The client type and version are checked against the server's support rules, and the verdict
	/// comes back as a ClientSupport value.
	/// </summary>
	public interface IHealthCheckClient
	{
		/// <summary>
		/// Check the server health
		/// </summary>
		/// <param name="clientType">Client type</param>
		/// <param name="clientVersion">Client app version</param>
		/// <returns>Health check server response</returns>
		bootstrap.IServiceRequest<HealthCheckResponse> CheckServerHealth(ClientType clientType, string clientVersion);
	}
}
