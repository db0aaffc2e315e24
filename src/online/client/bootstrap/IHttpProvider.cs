/*
 * Interface for an HTTP transport that reports each call's result through success and failure
 * delegates instead of return values; every verb takes the URL, a header collection and both
 * callbacks.
 */
using System.Collections.Specialized;

namespace online.client.bootstrap
{
	/// <summary>
	/// Http provider callback delegates.
	/// </summary>
	public delegate void OnHttpCallSuccess(int httpStatusCode, string serverResponseBody);
	/// <summary>
	/// The body defaults to null, so a failure with no server response can be raised with only a
	/// reason code.
	/// </summary>
	public delegate void OnHttpCallFailure(int reasonCode, string serverResponseBody = null);

	/// <summary>
	/// Http provider interface. 
	/// </summary>
	public interface IHttpProvider
	{
		void Get(string url, NameValueCollection headers, string contentType, OnHttpCallSuccess onCallSucccess, OnHttpCallFailure onCallFailure);

		void Post(string url, NameValueCollection headers, string contentType, string postBody, OnHttpCallSuccess onCallSucccess, OnHttpCallFailure onCallFailure);

		void Delete(string url, NameValueCollection headers, string contentType, OnHttpCallSuccess onCallSucccess, OnHttpCallFailure onCallFailure);

		/// <summary>
		/// Unlike Post, this takes form fields and file uploads rather than a content type and a
		/// body string.
		/// </summary>
		void PostMultipartFormData(string url, NameValueCollection headers, NameValueCollection formData, MultipartFileUpload[] fileUploads, OnHttpCallSuccess onCallSucccess, OnHttpCallFailure onCallFailure);
	}
}
