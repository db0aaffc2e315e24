namespace online.common.services.productkey
{
	public class ProductKeyRedemption
	{
		public string productKey;
		public string redeemedDate;
		public Product product;
	}
}
