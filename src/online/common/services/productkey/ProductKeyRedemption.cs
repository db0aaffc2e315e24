/*
 * One redemption, holding the product that the redeemed key granted.
 */
namespace online.common.services.productkey
{
	public class ProductKeyRedemption
	{
		public Product product;
	}
}
