namespace online.common.services.productkey
{
	/// <summary>
	/// On Success, the products the key granted; any other result grants nothing.
	/// </summary>
	public class RedeemProductKeyResponse
	{
		public enum Result
		{
			Undefined = 0,
			Success,
			Failure_KeyUnknown,
			Failure_KeyInUse,
			Failure_KeyExpired
		}

		public Result result;
		public ProductKeyRedemption[] productKeyRedemptions;
	}
}
