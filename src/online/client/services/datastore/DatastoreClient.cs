/*
 * Addresses one user's keys under datastore/users/{userId}/. Each call that takes a session token
 * has an overload that passes null, which leaves the session header off. Single-key writes go
 * through the array write, so both post the same JSON array shape.
 */
using System.Collections.Specialized;

using online.client.bootstrap;
using online.common.services.datastore;

namespace online.client.services.datastore
{
	/// <summary>
	/// Datastore service: a user's key/value store under datastore/users/{userId}.
	/// </summary>
	public class DatastoreClient : ServiceClient, IDatastoreClient
	{
		public DatastoreClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		public IServiceRequest<GetKeyListingResponse> GetKeyListingForUser(string userId)
		{
			return GetKeyListingForUser(null, userId);
		}

		public IServiceRequest<GetKeyListingResponse> GetKeyListingForUser(string sessionToken, string userId)
		{
			return Get<GetKeyListingResponse>(UserPath(userId) + "keys", sessionToken);
		}

		public IServiceRequest SetKeyForUser(string userId, KeyValueDTO keyValueToSet)
		{
			return SetKeyForUser(null, userId, keyValueToSet);
		}

		public IServiceRequest SetKeyForUser(string sessionToken, string userId, KeyValueDTO keyValueToSet)
		{
			// Wrapped in a one-element array, so the body is [{"key":…,"value":…}].
			return SetKeysForUser(sessionToken, userId, new KeyValueDTO[] { keyValueToSet });
		}

		public IServiceRequest SetKeysForUser(string userId, KeyValueDTO[] keyValuesToSet)
		{
			return SetKeysForUser(null, userId, keyValuesToSet);
		}

		public IServiceRequest SetKeysForUser(string sessionToken, string userId, KeyValueDTO[] keyValuesToSet)
		{
			return Post<object>(UserPath(userId) + "keys", sessionToken, keyValuesToSet);
		}

		public IServiceRequest<GetKeysResponse> GetKeysForUser(string userId, string[] keysToGet)
		{
			return GetKeysForUser(null, userId, keysToGet);
		}

		public IServiceRequest<GetKeysResponse> GetKeysForUser(string sessionToken, string userId, string[] keysToGet)
		{
			// Keys travel comma-joined in one query value, so keys a and b give values?keys=a%2Cb.
			// A null or empty array makes List return null, and Query then drops the parameter,
			// leaving no query string.
			return Get<GetKeysResponse>(UserPath(userId) + "values", sessionToken, "keys", List(keysToGet));
		}

		public IServiceRequest DeleteKeysForUser(string sessionToken, string userId, string[] keysToDelete)
		{
			return Delete<object>(UserPath(userId) + "keys", sessionToken, "keys", List(keysToDelete));
		}

		private static string UserPath(string userId)
		{
			// UrlEncode turns a space into + and a slash into %2F, so the id stays within one path
			// segment.
			return "datastore/users/" + Escape(userId) + "/";
		}
	}
}
