/*
 * Each public method builds an event as a bucket, a hierarchy of names and a payload dictionary,
 * then hands it to Post. Post sends that one event to the Localytics instance the caller passes in
 * and to PelreTor.Analytics.Instance. Level events also read the current scene name from
 * GameManager.Instance.SessionData, so they need a running session. Gear events share one payload
 * builder, and the enum-currency Rewards overload forwards to the string one.
 */
using System.Collections.Generic;
using PelreTor;

namespace Analytics
{
	/// <summary>
	/// The game's analytics events. Each is built as a bucket, a name hierarchy and a payload, and
	/// posted to Localytics and to the other running engines.
	/// </summary>
	public class CarnageAnalytics
	{
		public static void Screen(Localytics localytics, string screenName)
		{
			// A screen view goes to the Session bucket with an empty payload, and the screen name
			// is the second hierarchy entry after SCREEN_EVENT.
			Post(localytics, AnalyticsEngine.Bucket.Session, new object[] { Localytics.SCREEN_EVENT, screenName }, new Dictionary<string, object>());
		}

		public static void LevelStarted(Localytics localytics, bool was_tutorial = false)
		{
			// The tutorial flag is only set by the caller here; the other level methods fix it.
			PostLevelEvent(localytics, "Started", was_tutorial);
		}

		public static void LevelRestart(Localytics localytics)
		{
			// LevelRestart and TutorialLevelRestart send the same "Level"/"Restart" hierarchy and
			// differ only in the payload's tutorial flag.
			PostLevelEvent(localytics, "Restart", false);
		}

		public static void TutorialLevelRestart(Localytics localytics)
		{
			PostLevelEvent(localytics, "Restart", true);
		}

		public static void LevelQuit(Localytics localytics)
		{
			PostLevelEvent(localytics, "Quit", false);
		}

		public static void TutorialPrompt(Localytics localytics, string onboardingName)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["onboarding"] = onboardingName;
			Post(localytics, AnalyticsEngine.Bucket.Design, new object[] { "Tutorial", "Prompt" }, payload);
		}

		public static void Rewards(Localytics localytics, string source, string currencyName, int amount)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["source"] = source;
			payload["currency"] = new CurrencyAmount(currencyName, amount);
			// The source is in both the hierarchy and the payload, so events can be grouped by
			// source and still carry it as data.
			Post(localytics, AnalyticsEngine.Bucket.Reward, new object[] { "Reward", source }, payload);
		}

		public static void Rewards(Localytics localytics, string source, GameConst.CurrencyEnum currency, int amount)
		{
			// The currency is sent by its enum member name.
			Rewards(localytics, source, currency.ToString(), amount);
		}

		public static void GearPurchased(Localytics localytics, Rules.Wargear item, GameConst.CurrencyEnum currency, int cost, bool premiumPurchase = false)
		{
			Dictionary<string, object> payload = GearPayload(item, currency, cost);
			// Purchases add premium_purchase to the shared gear payload; equipping goes to the
			// Design bucket, while purchase, scrap and upgrade go to Business.
			payload["premium_purchase"] = premiumPurchase;
			Post(localytics, AnalyticsEngine.Bucket.Business, new object[] { "Gear", "Purchased", item.name }, payload);
		}

		public static void GearEquipped(Localytics localytics, Rules.Wargear item, GameConst.CurrencyEnum currency, int cost)
		{
			Post(localytics, AnalyticsEngine.Bucket.Design, new object[] { "Gear", "Equipped", item.name }, GearPayload(item, currency, cost));
		}

		public static void GearScrapped(Localytics localytics, Rules.Wargear item, GameConst.CurrencyEnum currency, int price)
		{
			Post(localytics, AnalyticsEngine.Bucket.Business, new object[] { "Gear", "Scrapped", item.name }, GearPayload(item, currency, price));
		}

		public static void GearUpgraded(Localytics localytics, Rules.Wargear item, GameConst.CurrencyEnum currency, int cost)
		{
			Post(localytics, AnalyticsEngine.Bucket.Business, new object[] { "Gear", "Upgraded", item.name }, GearPayload(item, currency, cost));
		}

		/// <summary>
		/// A real-money purchase of a store product, in the product's own currency.
		/// </summary>
		public static void ItemPurchased(Localytics localytics, TalviNia.StoreManager.StoreProduct product)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			// The price is scaled by 100 and the cast truncates toward zero, so a cost of 1.5 is
			// sent as 150; a null currency code is sent as an empty string.
			payload["currency_cost"] = new CurrencyAmount(product.currencyCode ?? string.Empty, (int)(product.cost * 100));
			payload["sku"] = product.identifier;
			payload["quantity"] = 1;
			Post(localytics, AnalyticsEngine.Bucket.Purchase, new object[] { "Purchase", product.identifier }, payload);
		}

		private static Dictionary<string, object> GearPayload(Rules.Wargear item, GameConst.CurrencyEnum currency, int amount)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["item"] = item.name;
			payload["currency"] = new CurrencyAmount(currency.ToString(), amount);
			return payload;
		}

		/// <summary>
		/// Level events name the scene played and whether it was a tutorial.
		/// </summary>
		private static void PostLevelEvent(Localytics localytics, string action, bool tutorial)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			// A null scene name is sent as an empty string, so the "level" key always has a value.
			payload["level"] = GameManager.Instance.SessionData.sceneDefinitionName ?? string.Empty;
			payload["tutorial"] = tutorial;
			Post(localytics, AnalyticsEngine.Bucket.Design, new object[] { "Level", action }, payload);
		}

		private static void Post(Localytics localytics, AnalyticsEngine.Bucket bucket, object[] hierarchy, Dictionary<string, object> payload)
		{
			// Both engines get the same hierarchy and payload objects.
			localytics.PostEvent(bucket, hierarchy, payload, null);
			PelreTor.Analytics.Instance.PostEvent(bucket, hierarchy, payload, null);
		}
	}
}
