// Stand-in for Prime31's GoogleIAB (Google Play billing calls). Answers unpaid: billing is not supported unless a
// test's own call offers a product, and no purchase goes through.
using System.Collections.Generic;

public static class GoogleIAB
{
	static readonly Dictionary<string, string> s_offered = new Dictionary<string, string>();
	static bool s_billingSupported;

	/// <summary>Test hook: the store lists this product at this price, which makes billing supported.</summary>
	public static void TestOfferProduct(string productId, string price)
	{
		s_offered[productId.ToLower()] = price;
	}

	/// <summary>Test hook: back to no products.</summary>
	public static void TestReset()
	{
		s_offered.Clear();
		s_billingSupported = false;
	}

	public static void init(string publicKey)
	{
		s_billingSupported = s_offered.Count > 0;
		if (s_billingSupported)
		{
			GoogleIABManager.billingSupported();
		}
		else
		{
			GoogleIABManager.billingNotSupported("Billing service unavailable on device.");
		}
	}

	public static void queryInventory(string[] skus)
	{
		if (!s_billingSupported)
		{
			GoogleIABManager.queryInventoryFailed("Billing service unavailable on device.");
			return;
		}
		var skuInfos = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			string price;
			if (s_offered.TryGetValue(sku.ToLower(), out price))
			{
				skuInfos.Add(new GoogleSkuInfo { productId = sku.ToLower(), price = price });
			}
		}
		GoogleIABManager.queryInventorySucceeded(new List<GooglePurchase>(), skuInfos);
	}

	public static void purchaseProduct(string sku)
	{
		if (!s_billingSupported)
		{
			GoogleIABManager.purchaseFailed("Billing service unavailable on device.");
		}
		else
		{
			GoogleIABManager.purchaseFailed("Purchase not paid (response: 1:User Canceled)");
		}
	}

	public static void consumeProduct(string sku)
	{
		GoogleIABManager.consumePurchaseFailed("Item not owned: " + sku);
	}
}
