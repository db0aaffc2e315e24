// Stand-in for Prime31's GoogleIABManager (Google Play billing events).
using System;
using System.Collections.Generic;

public class GoogleIABManager : Prime31.AbstractManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void billingSupported() { billingSupportedEvent?.Invoke(); }
	internal static void billingNotSupported(string error) { billingNotSupportedEvent?.Invoke(error); }
	internal static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
	internal static void queryInventoryFailed(string error) { queryInventoryFailedEvent?.Invoke(error); }
	internal static void purchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	internal static void consumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}
