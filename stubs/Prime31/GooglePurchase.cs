// Stand-in for Prime31's GooglePurchase (a Google Play in-app purchase record).
public class GooglePurchase
{
	public string productId { get; internal set; }
	public string orderId { get; internal set; }
	public string purchaseToken { get; internal set; }
	public string originalJson { get; internal set; }
}
