// Stand-in for Prime31's GooglePurchase (a Google Play in-app purchase record).
using System.Collections.Generic;

public class GooglePurchase
{
	public string productId { get; internal set; }
	public string orderId { get; internal set; }
	public string purchaseToken { get; internal set; }
	public string originalJson { get; internal set; }

	internal GooglePurchase()
	{
	}

	/// <summary>A purchase read from Google's purchase data (the JSON a purchase's originalJson holds).</summary>
	public GooglePurchase(Dictionary<string, object> dict)
	{
		object value;
		productId = dict.TryGetValue("productId", out value) ? value as string : null;
		orderId = dict.TryGetValue("orderId", out value) ? value as string : null;
		purchaseToken = dict.TryGetValue("purchaseToken", out value) ? value as string : null;
	}
}
