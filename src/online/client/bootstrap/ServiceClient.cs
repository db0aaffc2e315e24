using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Json;

using online.common;
using online.common.services.productkey;

namespace online.client.bootstrap
{
	/// <summary>
	/// Base of the service clients: builds each request with the client headers (client type,
	/// version, device), the session token or authenticator of the call, and a JSON body.
	/// </summary>
	public abstract class ServiceClient
	{
		/// <summary>
		/// DTO fields are sent by their own names; enums go as integers.
		/// </summary>
		public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

		private readonly IHttpProvider m_http;
		private readonly string m_baseUrl;
		private readonly NameValueCollection m_clientHeaders;

		protected ServiceClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
		{
			m_http = http;
			m_baseUrl = baseUrl;
			m_clientHeaders = clientHeaders;
		}

		protected ServiceRequest<TResp> Post<TResp>(string path, string sessionToken, object body, Authenticator auth = null)
		{
			string json = JsonSerializer.Serialize(body ?? new object(), JsonOptions);
			return new ServiceRequest<TResp>(m_http, "POST", m_baseUrl + path, BuildHeaders(sessionToken, auth), json);
		}

		protected ServiceRequest<TResp> Get<TResp>(string path, string sessionToken, params string[] query)
		{
			return new ServiceRequest<TResp>(m_http, "GET", m_baseUrl + path, BuildHeaders(sessionToken, null), Query(query));
		}

		protected ServiceRequest<TResp> Get<TResp>(string path, Authenticator auth)
		{
			return new ServiceRequest<TResp>(m_http, "GET", m_baseUrl + path, BuildHeaders(null, auth), string.Empty);
		}

		protected ServiceRequest<TResp> Delete<TResp>(string path, string sessionToken, params string[] query)
		{
			return new ServiceRequest<TResp>(m_http, "DELETE", m_baseUrl + path, BuildHeaders(sessionToken, null), Query(query));
		}

		private NameValueCollection BuildHeaders(string sessionToken, Authenticator auth)
		{
			NameValueCollection headers = new NameValueCollection(m_clientHeaders);
			if (sessionToken != null)
			{
				headers[Headers.SESSION_TOKEN] = sessionToken;
			}
			if (auth != null)
			{
				headers[Headers.XExtAuthProvider] = auth.provider.ToString();
				headers[Headers.XExtAuthUid] = auth.uid;
				headers[Headers.XExtAuthToken] = auth.token;
			}
			return headers;
		}

		/// <summary>
		/// Builds "?name=value&amp;..." from name, value pairs, leaving out null values; empty when
		/// none is left.
		/// </summary>
		protected static string Query(params string[] pairs)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				if (pairs[i + 1] != null)
				{
					sb.Append(sb.Length == 0 ? "?" : "&").Append(pairs[i]).Append('=').Append(WebUtility.UrlEncode(pairs[i + 1]));
				}
			}
			return sb.ToString();
		}

		protected static string List(string[] values)
		{
			return values == null || values.Length == 0 ? null : string.Join(",", values);
		}

		protected static string Escape(string pathPart)
		{
			return WebUtility.UrlEncode(pathPart);
		}
	}
}
