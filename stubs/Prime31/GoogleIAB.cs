// Stand-in for Prime31's GoogleIAB (Google Play billing calls). Answers unpaid: billing is not supported and no purchase
// goes through unless a test's own call offers a product and pays for its next purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JsonFx.Json;

public static class GoogleIAB
{
	static readonly Dictionary<string, string> s_offered = new Dictionary<string, string>();
	static readonly List<string> s_paidPurchases = new List<string>();
	static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();
	static bool s_billingSupported;
	static int s_orderCount;

	/// <summary>Test hook: the store lists this product at this price, which makes billing supported.</summary>
	public static void TestOfferProduct(string productId, string price)
	{
		s_offered[productId.ToLower()] = price;
	}

	/// <summary>Test hook: the next purchase of this product is paid.</summary>
	public static void TestGrantNextPurchase(string productId)
	{
		s_paidPurchases.Add(productId.ToLower());
	}

	/// <summary>Test hook: back to no products, no payments and nothing owned.</summary>
	public static void TestReset()
	{
		s_offered.Clear();
		s_paidPurchases.Clear();
		s_owned.Clear();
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
		GoogleIABManager.queryInventorySucceeded(new List<GooglePurchase>(s_owned), skuInfos);
	}

	public static void purchaseProduct(string sku)
	{
		sku = sku.ToLower();
		if (!s_billingSupported)
		{
			GoogleIABManager.purchaseFailed("Billing service unavailable on device.");
		}
		else if (s_owned.Any(p => p.productId == sku))
		{
			GoogleIABManager.purchaseFailed("Unable to buy item (response: 7:Item Already Owned)");
		}
		else if (!s_offered.ContainsKey(sku) || !s_paidPurchases.Remove(sku))
		{
			GoogleIABManager.purchaseFailed("Purchase not paid (response: 1:User Canceled)");
		}
		else
		{
			s_orderCount++;
			var purchase = new GooglePurchase { productId = sku, orderId = "order." + s_orderCount, purchaseToken = Guid.NewGuid().ToString("N") };
			var record = new Dictionary<string, object> {
				{ "orderId", purchase.orderId },
				{ "productId", purchase.productId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "purchaseToken", purchase.purchaseToken },
			};
			var json = new StringBuilder();
			new JsonWriter(json).Write(record);
			purchase.originalJson = json.ToString();
			s_owned.Add(purchase);
			GoogleIABManager.purchaseSucceeded(purchase);
		}
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = s_owned.FirstOrDefault(p => p.productId == sku.ToLower());
		if (purchase == null)
		{
			GoogleIABManager.consumePurchaseFailed("Item not owned: " + sku);
			return;
		}
		s_owned.Remove(purchase);
		GoogleIABManager.consumePurchaseSucceeded(purchase);
	}
}
