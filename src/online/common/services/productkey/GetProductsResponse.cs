/*
 * The product list from productkeys/products, which is asked for without any session token.
 */
namespace online.common.services.productkey
{
	public class GetProductsResponse
	{
		public Product[] products;
	}
}
