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

	static readonly Queue<Action> s_answers = new Queue<Action>();

	/// <summary>The billing service's answer to a call, raised on a frame after the call returns.</summary>
	internal static void Answer(Action answer) { s_answers.Enqueue(answer); }

	internal static void Reset()
	{
		s_answers.Clear();
		billingSupportedEvent = null;
		billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null;
		queryInventoryFailedEvent = null;
		purchaseSucceededEvent = null;
		purchaseFailedEvent = null;
		consumePurchaseSucceededEvent = null;
		consumePurchaseFailedEvent = null;
	}

	/// <summary>
	/// Prime31's manager raises its events when the plugin messages it; this one raises queued
	/// answers from Update, taking the count first so answers queued meanwhile wait a frame.
	/// </summary>
	void Update()
	{
		for (int n = s_answers.Count; n > 0; --n)
		{
			s_answers.Dequeue()();
		}
	}

	internal static void billingSupported() { billingSupportedEvent?.Invoke(); }
	internal static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
	internal static void purchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	internal static void consumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
	internal static void consumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}
