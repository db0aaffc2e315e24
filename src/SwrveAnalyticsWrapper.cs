using System.Collections.Generic;
using PelreTor;

/// <summary>
/// Purchase events the Swrve dashboards track: a soft-currency purchase posted to the running
/// analytics engines as a Purchase event (currency cost, sku, quantity).
/// </summary>
public class SwrveAnalyticsWrapper
{
	private static SwrveAnalyticsWrapper s_instance;

	public static SwrveAnalyticsWrapper Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new SwrveAnalyticsWrapper();
			}
			return s_instance;
		}
	}

	public void Purchase(string item, string currency, int cost, int quantity)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload["currency_cost"] = new CurrencyAmount(currency, cost);
		payload["sku"] = item;
		payload["quantity"] = quantity;
		PelreTor.Analytics.Instance.PostEvent(AnalyticsEngine.Bucket.Purchase, new object[] { "Purchase", item }, payload, null);
	}
}
