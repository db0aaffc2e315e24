namespace online.common.services.healthcheck
{
	/// <summary>
	/// The server's verdict on the calling client type and version.
	/// </summary>
	public class HealthCheckResponse
	{
		public ClientSupport clientSupport;
	}
}
