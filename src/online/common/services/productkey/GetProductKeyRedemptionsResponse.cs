namespace online.common.services.productkey
{
	/// <summary>
	/// The keys the authenticated user has redeemed.
	/// </summary>
	public class GetProductKeyRedemptionsResponse
	{
		public ProductKeyRedemption[] productKeyRedemptions;
	}
}
