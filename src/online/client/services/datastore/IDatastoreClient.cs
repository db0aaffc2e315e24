using online.common.services.datastore;

namespace online.client.services.datastore
{
	/// <summary>
	/// Overloads without a session token act for the calling user; the token overloads let another
	/// user's keys be reached with the rights named in each summary.
	/// </summary>
	public interface IDatastoreClient
	{
		//
		// Get Key Listing
		// 

		/// <summary>
		/// Reads user's key metadata, omitting value
		/// </summary>
		/// <response cref="GetKeyListingResponse">GetKeyListingResponse containing the key metadata</response>
		/// <param name="userId">Target user id</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest<GetKeyListingResponse> GetKeyListingForUser(string userId);

		/// <summary>
		/// Reads user's key metadata, omitting value
		/// </summary>
		/// <response cref="GetKeyListingResponse">GetKeyListingResponse containing the key metadata</response>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">Target user id. Administrators and Read-Havers only</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest<GetKeyListingResponse> GetKeyListingForUser(string sessionToken, string userId);



		//
		// Set single key
		//

		/// <summary>
		/// Sets user's key to a given value. Known to be consistent, does not indicate
		/// whether or not we forcibly deleted a row if actual save side quota exceeded 
		/// </summary>
		/// <returns>server response</returns>
		/// <param name="userId">Target user id</param>
		/// <param name="keyValueToSet">Key and value</param>
		bootstrap.IServiceRequest SetKeyForUser(string userId, KeyValueDTO keyValueToSet);

		/// <summary>
		/// Sets user's key to a given value
		/// </summary>
		/// <returns>server response</returns>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">Target user id. Admins and Writehavers only</param>
		/// <param name="keyValueToSet">Key and value</param>
		bootstrap.IServiceRequest SetKeyForUser(string sessionToken, string userId, KeyValueDTO keyValueToSet);



		//
		// Set multiple keys
		//

		/// <summary>
		/// Sets user's key to a given value. Known to be consistent, does not indicate
		/// whether or not we forcibly deleted a row if actual save side quota exceeded 
		/// </summary>
		/// <returns>server response</returns>
		/// <param name="userId">Target user id. Admins and Writehavers only</param>
		/// <param name="keyValuesToSet">key value tuples to save</param>
		bootstrap.IServiceRequest SetKeysForUser(string userId, KeyValueDTO[] keyValuesToSet);

		/// <summary>
		/// Sets user's key to a given value. Known to be consistent, does not indicate
		/// whether or not we forcibly deleted a row if actual save side quota exceeded 
		/// </summary>
		/// <returns>server response</returns>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">Target user id. Admins and Writehavers only</param>
		/// <param name="keyValuesToSet">key value tuples to save</param>
		bootstrap.IServiceRequest SetKeysForUser(string sessionToken, string userId, KeyValueDTO[] keyValuesToSet);



		//
		// Get keys
		//

		/// <summary>
		/// Read user's key values
		/// </summary>
		/// <response cref="GetKeysResponse">GetKeysResponse containing the user's requested key values</response>
		/// <param name="userId">Target userid</param>
		/// <param name="keysToGet">Keys to read. Maximum 128 characters per key, keys with more than 128 characters will be truncated</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest<GetKeysResponse> GetKeysForUser(string userId, string[] keysToGet);

		/// <summary>
		/// Read user's key values
		/// </summary>
		/// <response cref="GetKeysResponse">GetKeysResponse containing the user's requested key values</response>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">Target userid. Administrators and Readhavers only</param>
		/// <param name="keysToGet">Keys to read. Maximum 128 characters per key, keys with more than 128 characters will be truncated</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest<GetKeysResponse> GetKeysForUser(string sessionToken, string userId, string[] keysToGet);



		//
		// Delete multiple keys
		// 

		/// <summary>
		/// Deletes user's key values
		/// </summary>
		/// <param name="sessionToken">Session token</param>
		/// <param name="userId">Target userid</param>
		/// <param name="keysToDelete">list of keys</param>
		/// <returns>server response</returns>
		bootstrap.IServiceRequest DeleteKeysForUser(string sessionToken, string userId, string[] keysToDelete);
	}
}
