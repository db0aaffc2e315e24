namespace online.common.services.accounts
{
	/// <summary>
	/// Direction in which an account resolve is applied
	/// </summary>
	public enum AccountResolveType
	{
		/// <summary>
		/// LocalToServer is zero and so is the default when no direction is set.
		/// </summary>
		LocalToServer = 0,
		ServerToLocal
	}
}

namespace online.common.services.healthcheck
{
	/// <summary>
	/// Server verdict on the calling client type and version
	/// </summary>
	public enum ClientSupport
	{
		/// <summary>
		/// Zero is an error here, so a response with this field unset reads as unsupported, not as
		/// Ok.
		/// </summary>
		ErrorClientTypeNotSupported = 0,
		ErrorClientTypeUnrecognized,
		Ok,
		NeedsUpgrade
	}
}

namespace online.common.services.leaderboards
{
	/// <summary>
	/// Query string parameters of leaderboard requests
	/// </summary>
	public interface IUriQueryStringParams
	{
		/// <summary>
		/// Only userIds has a setter, so callers can change the user filter after the query is
		/// built.
		/// </summary>
		string matchType { get; }
		string[] userIds { get; set; }
		string[] reportMetaKeys { get; }
		string viewName { get; }
		string viewValue { get; }
		int startRank { get; }
		int limit { get; }
	}

	public enum StatFuncType
	{
		/// <summary>
		/// None is zero, meaning no function is applied.
		/// </summary>
		None = 0,
		Min,
		Max
	}
}

namespace online.common.services.matches
{
	public enum MatchOutcome
	{
		/// <summary>
		/// None is zero, so an unset outcome is never read as a result.
		/// </summary>
		None = 0,
		Drop,
		Win,
		Lose,
		Draw
	}
}

namespace online.common.services.productkey
{
	public enum ProductKeyFormat
	{
		/// <summary>
		/// Undefined is zero, so an unset format is never taken as a valid one.
		/// </summary>
		Undefined = 0,
		KeyFormat_5x5,
		KeyFormat_3x5
	}
}

namespace online.common.services.stats
{
	public enum StatType
	{
		/// <summary>
		/// Unlike StatFuncType, this also has Sum; the values of the two line up only up to Max.
		/// </summary>
		None = 0,
		Min,
		Max,
		Sum
	}
}
