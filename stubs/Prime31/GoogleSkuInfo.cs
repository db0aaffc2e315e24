// Stand-in for Prime31's GoogleSkuInfo (a Google Play product listing).
public class GoogleSkuInfo
{
	public string productId { get; internal set; }
	public string price { get; internal set; }
}
