namespace online.common.services.productkey
{
	/// <summary>
	/// What a product key grants; the game names its reward by the description.
	/// </summary>
	public class Product
	{
		public string productId;
		public string productDescription;
	}
}
