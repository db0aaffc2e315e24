using online.common;
using online.common.services;
using online.common.services.accounts;
using online.common.services.datastore;
using online.common.services.leaderboards;
using online.common.services.matches;
using online.common.services.productkey;
using online.common.services.social;
using online.common.services.healthcheck;
using online.common.services.tournaments;

using System;
using System.Linq;


namespace online.client.bootstrap 
{
	/// <summary>
	/// Unknown is zero, so an unset field reads as Unknown rather than as a real environment.
	/// </summary>
	public enum EnvironmentType
	{
		Unknown = 0,
		Dev,
		Qa,
		Eval,
		Prod
	}
}

namespace online.common.services.social
{
	public enum ExternalIdentityProvider
	{
		/// <summary>
		/// Values are sent as integers, so new providers go at the end to keep existing numbers
		/// stable.
		/// </summary>
		Error = 0, // 0 value means invalid
		Email,
		Facebook,
		GameCenter,
		GooglePlay
	}
}

namespace online.common.services
{
	public static class Tournaments
	{
		public enum Groups
		{
			/// <summary>
			/// Unknown is -1 so that TrueTop can be zero; the letters then run upwards from 1.
			/// </summary>
			Unknown = -1,
			TrueTop = 0,
			A,
			B,
			C,
			D,
			E,
			F,
			G,
			H,
			I,
			J,
			K,
		}
	}
}

/// <summary>
/// Holds constants for use, which are also used in the server side, so they need to be in
/// a shared file
/// </summary>
namespace online.common
{
	/// <summary>
	/// HTTP header names. They have to be compile time constants to work in switch blocks.
	/// Having them in a shared utils class should make it safer and more consistent between clients and servers
	/// </summary>
	public static class Headers
	{
		/// <summary>
		/// An acceptable inbound header for HttpExchange - which client type does
		/// the exchange come from 
		/// </summary>
		public const string XClientType = "X-Client-Type";
		/// <summary>
		/// Client type and version are sent together so the server can judge support for the
		/// client.
		/// </summary>
		public const string XClientVersion = "X-Client-Version";
		public const string XExtAuthProvider = "X-Auth-Provider";
		public const string XExtAuthUid = "X-Auth-Uid";
		public const string XExtAuthToken = "X-Auth-Token";
		/// <summary>
		/// This name differs in style from the rest but is the one the server reads; renaming the
		/// constant is fine, changing its value is not.
		/// </summary>
		public const string SESSION_TOKEN = "X-Session-Token";
		public const string XHttpErrorsMute = "X-Http-Errors-Mute";

		/// <summary>
		/// The constants are const so they can be used as switch labels; their values must match on
		/// client and server.
		/// </summary>
		public const string XHttpErrorStatusHeader = "X-Http-Error-Status";

		public const string XHttpDeviceUniqueIdentifier = "X-Device-Unique-Identifier";

		/// <summary>
		/// This enum is not the same as ExternalIdentityProvider, and its values do not line up
		/// with it.
		/// </summary>
		public enum ExternalAuthProvider
		{
			Carnage,
			Facebook
		}
	}

	public static class Constraints
	{
		// User guid length range
		public const int MinUserGuidLength = 24;
		/// <summary>
		/// Ids must be 24 to 64 characters long, inclusive.
		/// </summary>
		public const int MaxUserGuidLength = 64;

		// User username length range
		public const int MinUsernameLength = 6;
		/// <summary>
		/// Usernames must be 6 to 32 characters; outside that range the server returns
		/// FormUsernameLengthInvalid.
		/// </summary>
		public const int MaxUsernameLength = 32;

		// User password length range
		public const int MinPasswordLength = 6;
		/// <summary>
		/// Passwords must be 6 to 32 characters; outside that range the server returns
		/// FormPasswordLengthInvalid.
		/// </summary>
		public const int MaxPasswordLength = 32;

		// Max datastore key length
		public const int MaximumDatastoreKeyLength = 128;

		// Maximum datastore value length
		public const int MaximumDatastoreValueLength = 49152; // (48kb)

		// Max usergroup id length range
		public const int MinUserGroupIdLength = 1;
		/// <summary>
		/// Group ids must be 1 to 64 characters long.
		/// </summary>
		public const int MaxUserGroupIdLength = 64;
	}

	public enum ClientType
	{
		/// <summary>
		/// Values are set explicitly because they are shared with the server; never reuse or
		/// renumber them.
		/// </summary>
		Unknown     = 0,
		Editor      = 1,
		Ios         = 2,
		AndroidEval = 3,
		AndroidGoogle = 4,
		AndroidAmazon = 5,
		AndroidPlayphone = 6,
		Steam = 7,
	}

	public enum AccountStatus
	{
		/// <summary>
		/// New is zero, so an account with no status set counts as New.
		/// </summary>
		New = 0,
		Activated,
		Locked,
		Deactivated
	}

	/// <summary>
	/// Application specific response codes. 
	/// </summary>
	public enum ApplicationCode
	{
		/// <summary>
		/// Negative codes are raised on the client, 5xx codes mirror HTTP status codes, and 1000
		/// and above come from the application, each area in its own block of thousands.
		/// </summary>
		None = 0,

		/// <summary>
		/// Http client errors
		/// </summary>
		HttpClientError = -100,

		/// <summary>
		/// Client specific catch all unknown error
		/// </summary>
		HttpClientUnknownError = -99,

		/// <summary>
		/// Http client received an empty/null server response
		/// </summary>
		HttpClientNullOrEmptyServerResponseError = -98,

		/// <summary>
		/// Catch all error. Unexpected application errors
		/// </summary>
		HttpServerInternalError = 500,

		/// <summary>
		/// Usually server is unavailable
		/// </summary>
		HttpServerBadGateway = 502,

		/// <summary>
		/// Use for maintenance downtime
		/// </summary>
		HttpServerServiceUnavailable = 503,

		#region Session Errors

		/// <summary>
		/// Session token is required
		/// </summary>
		SessionTokenRequired = 1000,

		/// <summary>
		/// Session token is invalid.
		/// </summary>
		SessionTokenInvalid,

		/// <summary>
		/// Session token is expired.
		/// </summary>
		SessionTokenExpired,

		/// <summary>
		/// Session token is valid but not found - logout happened, or session expired
		/// </summary>
		SessionRemoved,


		#endregion // Session Errors

		#region Validation Errors

		// User membership registration 
		FormUserDeviceSecretMustNotBeEmpty	= 2000,
		/// <summary>
		/// The validation codes are numbered explicitly; the other blocks number implicitly from
		/// their first value, so new codes go only at the end of a block.
		/// </summary>
		FormUserDeviceSecretLengthInvalid	= 2001,
		FormUsernameMustNotBeEmpty			= 2002,
		FormEmailMustNotBeEmpty				= 2003,
		FormUsernameOrEmailMustNotBeEmpty	= 2004,
		FormUsernameLengthInvalid			= 2005,
		FormUsernameInvalidCharacters		= 2006,
		FormPasswordMustNotBeEmpty			= 2007,
		FormPasswordLengthInvalid			= 2008,
		FormPasswordNotAllowed				= 2009,
		FormOneTimeTokenMustNotBeEmpty		= 2010,

		#endregion // Validation Errors

		#region Accounts Error Codes

		/// <summary>
		/// Codes in this block count up from 10000, so inserting a member in the middle shifts
		/// every code after it.
		/// </summary>
		AccountsUserDoesNotExists = 10000,
		AccountsNotVerified,
		AccountsLocked,
		AccountsDeactivated,
		AccountsUsernameTaken,
		AccountsEmailTaken,
		AccountsEmailDoesNotExists,
		AccountsEmailInvalid,
		AccountsInvalidLogin,
		AccountsChangeInvalidOneTimeToken,
		AccountsUnauthorizedUpdate,
		AccountsInvalidAccountSecret,

		/// <summary>
		/// These three follow on from AccountsInvalidAccountSecret, taking 10012 to 10014.
		/// </summary>
		AccountsExternalUserDoesNotExists,
		AccountsResolveAccountInvalid,
		AccountsResolveUnauthorized,

		#endregion // Accounts Error Codes

		#region Social Error Codes

		/// <summary>
		/// Codes in this block count up from 11000 in the order listed.
		/// </summary>
		FacebookAccessTokenMustNotBeEmpty = 11000,
		FacebookAccessTokenInvalid,
		FacebookIdAlreadyLinked,
		GamecenterIdAlreadyLinked,
		GoogleplayIdAlreadyLinked,
		EmailInvalid,
		PasswordInvalid,

		#endregion // End Social Error Codes

		#region Achievements Error Codes

		/// <summary>
		/// Each area starts its own block of thousands, so areas cannot collide.
		/// </summary>
		AchievementDoesNotExists = 12000,
		#endregion // Achievement Error Codes

		#region Datastore Error Codes

		/// <summary>
		/// Case where user requests read/save for keys which are not theirs
		/// to read or save
		/// </summary>
		DatastoreIllegalAccess = 13000,
		/// <summary>
		/// These two take 13001 and 13002.
		/// </summary>
		DatastoreInvalidKey,
		DatastoreMaximumValueLengthExceeded,

		#endregion // End Datastore Error Codes

		#region Matches Error Codes
		/// <summary>
		/// Codes in this block count up from 14000 in the order listed.
		/// </summary>
		MatchesInvalidMap = 14000,
		MatchesInvalidMatch,
		MatchesAlreadyFull,
		MatchesAlreadyClosed,
		MatchesReportsCannotSubmitMore,
		MatchesInvalidReport,
		#endregion

		#region Leaderboards Error Codes

		LeaderboardsInvalidLeaderboard = 15000,
		/// <summary>
		/// The Iap and Tournaments codes sit in the leaderboard block at 15001 to 15003; moving
		/// them would change their numbers.
		/// </summary>
		IapInvalidProduct,
		IapInvalidPurchase,
		TournamentsNotQualifiedToPlay,

		#endregion // Leaderboards Error Codes
	}



}
