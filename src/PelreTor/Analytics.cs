using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelreTor
{
	/// <summary>
	/// Runs the analytics engines: StartEngines makes the Localytics, HasOffers and Tapstream
	/// engines from AnalyticsSettings and starts them; PostEvent hands an event to the attribution
	/// engines (Localytics gets the game's events through CarnageAnalytics). The user id is made
	/// once and kept in PlayerPrefs.
	/// </summary>
	public class Analytics : Singleton<Analytics>
	{
		public const string USER_ID_PREF = "AnalyticsUserId";

		private User m_user;
		private List<AnalyticsEngine> m_engines = new List<AnalyticsEngine>();

		public User User
		{
			get { return m_user; }
		}

		public void StartEngines()
		{
			string userId = PlayerPrefs.GetString(USER_ID_PREF, string.Empty);
			if (string.IsNullOrEmpty(userId))
			{
				userId = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(USER_ID_PREF, userId);
				PlayerPrefs.Save();
			}
			m_user = new User(userId);

			WWWCallHelper callHelper = gameObject.AddComponent<WWWCallHelper>();
			Localytics localytics = new Localytics(AnalyticsSettings.MakeLocalyticsEngine(), callHelper);
			localytics.Start();
			gameObject.AddComponent<CarnagePushNotifications>();

			m_engines.Add(new HasOffersEngine(AnalyticsSettings.MakeHasOffersEngine(), callHelper));
			m_engines.Add(new TapstreamEngine(AnalyticsSettings.MakeTapstreamEngine(), callHelper));
			foreach (AnalyticsEngine engine in m_engines)
			{
				engine.Start();
			}
		}

		public void PostEvent(AnalyticsEngine.Bucket bucket, object[] hierarchy, Dictionary<string, object> payload, List<string> dimensions)
		{
			foreach (AnalyticsEngine engine in m_engines)
			{
				engine.PostEvent(bucket, hierarchy, payload, dimensions);
			}
		}
	}
}
