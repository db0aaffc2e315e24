using System.Collections.Specialized;

namespace online.client.bootstrap
{
	/// <summary>
	/// Http request information postmortem log
	/// </summary>
	public interface IRequestInfo
	{
		/// <summary>
		/// Gets the endpoint URL.
		/// </summary>
		/// <value>The endpoint URL.</value>
		string EndpointUrl{ get; }
		
		/// <summary>
		/// Gets the http query string (as a POST if HTTP Method is POST).
		/// </summary>
		/// <value>The query string.</value>
		string QueryString{ get; }
		
		/// <summary>
		/// Gets the HTTP request headers.
		/// </summary>
		/// <value>The http headers.</value>
		NameValueCollection Headers {get;}
		
		/// <summary>
		/// Gets the server response.
		/// </summary>
		/// <value>The server response.</value>
		string ServerResponse{get;}
	}
}
