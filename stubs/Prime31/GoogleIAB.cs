// Stand-in for Prime31's GoogleIAB (Google Play billing calls), as the billing service answers a player who doesn't
// pay: billing is supported, every product asked about is listed, every purchase goes unpaid. Answers come as the
// manager's events on a later frame. Only a test's own call puts a paid purchase in the player's inventory.
using System.Collections.Generic;
using System.Text.Json;

public static class GoogleIAB
{
	/// <summary>What the store lists each product at.</summary>
	const string Price = "$0.99";

	static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();

	/// <summary>Test hook: the player paid for this product and it is not consumed yet.</summary>
	public static void TestOwn(string productId, string orderId, string purchaseToken)
	{
		string json = JsonSerializer.Serialize(new Dictionary<string, string> { { "orderId", orderId }, { "productId", productId.ToLower() }, { "purchaseToken", purchaseToken } });
		s_owned.Add(new GooglePurchase { productId = productId.ToLower(), orderId = orderId, purchaseToken = purchaseToken, originalJson = json });
	}

	/// <summary>Test hook: nothing owned, no answer pending, no listener left from an earlier run.</summary>
	public static void TestReset()
	{
		s_owned.Clear();
		GoogleIABManager.Reset();
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.Answer(GoogleIABManager.billingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		var skuInfos = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			skuInfos.Add(new GoogleSkuInfo { productId = sku.ToLower(), price = Price });
		}
		var owned = new List<GooglePurchase>(s_owned);
		GoogleIABManager.Answer(() => GoogleIABManager.queryInventorySucceeded(owned, skuInfos));
	}

	public static void purchaseProduct(string sku)
	{
		GoogleIABManager.Answer(() => GoogleIABManager.purchaseFailed("Purchase not paid (response: 1:User Canceled)"));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = s_owned.Find(p => p.productId == sku.ToLower());
		if (purchase == null)
		{
			GoogleIABManager.Answer(() => GoogleIABManager.consumePurchaseFailed("Item not owned: " + sku));
			return;
		}
		s_owned.Remove(purchase);
		GoogleIABManager.Answer(() => GoogleIABManager.consumePurchaseSucceeded(purchase));
	}
}
