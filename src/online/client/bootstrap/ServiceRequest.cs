using System;
using System.Collections.Specialized;
using System.Text.Json;

using online.common;

namespace online.client.bootstrap
{
	/// <summary>
	/// One call to a service endpoint, sent through the http provider when Execute is called. The
	/// body of a successful reply is read as TResp only when a typed success handler is set; a
	/// reply that cannot be read is reported to the failure handler.
	/// </summary>
	public class ServiceRequest<TResp> : IServiceRequest<TResp>, IRequestInfo
	{
		public const string JsonContentType = "application/json";

		private readonly IHttpProvider m_http;
		private readonly string m_method;
		private OnServiceRequestSuccessIgnoringResponse m_successHandler;
		private OnServiceRequestSuccess<TResp> m_typedSuccessHandler;
		private OnServiceRequestFailure m_failureHandler;

		public string EndpointUrl { get; private set; }
		public string QueryString { get; private set; }
		public NameValueCollection Headers { get; private set; }
		public string ServerResponse { get; private set; }

		/// <summary>
		/// For GET and DELETE the query string is appended to the endpoint; for POST it is the body.
		/// </summary>
		public ServiceRequest(IHttpProvider http, string method, string endpointUrl, NameValueCollection headers, string queryString)
		{
			m_http = http;
			m_method = method;
			EndpointUrl = endpointUrl;
			Headers = headers;
			QueryString = queryString;
		}

		public IServiceRequest WithSuccessHandler(OnServiceRequestSuccessIgnoringResponse successHandler)
		{
			m_successHandler = successHandler;
			return this;
		}

		public IServiceRequest<TResp> WithSuccessHandler(OnServiceRequestSuccess<TResp> successHandler)
		{
			m_typedSuccessHandler = successHandler;
			return this;
		}

		public IServiceRequest WithFailureHandler(OnServiceRequestFailure failureHandler)
		{
			m_failureHandler = failureHandler;
			return this;
		}

		public void Execute()
		{
			switch (m_method)
			{
			case "GET":
				m_http.Get(EndpointUrl + QueryString, Headers, JsonContentType, OnHttpSuccess, OnHttpFailure);
				break;
			case "DELETE":
				m_http.Delete(EndpointUrl + QueryString, Headers, JsonContentType, OnHttpSuccess, OnHttpFailure);
				break;
			default:
				m_http.Post(EndpointUrl, Headers, JsonContentType, QueryString, OnHttpSuccess, OnHttpFailure);
				break;
			}
		}

		private void OnHttpSuccess(int httpStatusCode, string serverResponseBody)
		{
			ServerResponse = serverResponseBody;
			if (m_typedSuccessHandler != null)
			{
				if (string.IsNullOrEmpty(serverResponseBody))
				{
					Fail((int)ApplicationCode.HttpClientNullOrEmptyServerResponseError, null);
					return;
				}
				TResp response;
				try
				{
					response = JsonSerializer.Deserialize<TResp>(serverResponseBody, ServiceClient.JsonOptions);
				}
				catch (Exception e)
				{
					Fail((int)ApplicationCode.HttpClientUnknownError, e.Message);
					return;
				}
				m_typedSuccessHandler(response);
			}
			if (m_successHandler != null)
			{
				m_successHandler();
			}
		}

		private void OnHttpFailure(int reasonCode, string serverResponseBody)
		{
			ServerResponse = serverResponseBody;
			Fail(reasonCode, serverResponseBody);
		}

		/// <summary>
		/// A failure nobody handles is logged, so it is never lost silently.
		/// </summary>
		private void Fail(int reason, string description)
		{
			if (m_failureHandler == null || !m_failureHandler(this, reason, description))
			{
				UnityEngine.Debug.LogWarning("Service call " + m_method + " " + EndpointUrl + " failed: " + (ApplicationCode)reason + " " + description);
			}
		}
	}
}
