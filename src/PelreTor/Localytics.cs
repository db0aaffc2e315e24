/*
 * Analytics.StartEngines builds this engine and starts it, and that start reaches OnEngineStart.
 * OnEngineStart links the SDK with the API key and subscribes to its push event. It asks the SDK
 * to register for push only when a sender id is set. After that, PostEvent turns each event into
 * either a screen tag or a named event, and pushes are fanned out to the delegates in the list.
 */
using System.Collections.Generic;

namespace PelreTor
{
	/// <summary>
	/// The game's Localytics engine over the Localytics SDK: screens are tagged as screens, every
	/// other event as an event named after its hierarchy ("Level:Started") with its payload as
	/// attributes. Push notifications the SDK receives go to the registered delegates.
	/// </summary>
	public class Localytics : AnalyticsEngine
	{
		public const string SCREEN_EVENT = "Screen";

		public delegate void PushNotificationDelegate(Dictionary<string, object> notificationData);

		private static Localytics s_instance;

		private List<PushNotificationDelegate> m_pushDelegates = new List<PushNotificationDelegate>();

		public static Localytics Instance
		{
			get { return s_instance; }
		}

		public Localytics(EngineSettings settings, WWWCallHelper callHelper) : base(settings, callHelper)
		{
			// Each new engine replaces the static instance, so Instance returns the engine built
			// last, or null before any is built.
			s_instance = this;
		}

		public override void OnEngineStart()
		{
			LocalyticsUnity.Localytics.Integrate(Settings.ApiKey);
			LocalyticsUnity.Localytics.PushNotificationReceived += OnPushNotificationReceived;
			if (!string.IsNullOrEmpty(Settings.PushSenderId))
			{
				LocalyticsUnity.Localytics.RegisterForPush(Settings.PushSenderId);
			}
		}

		public override void PostEvent(Bucket bucket, object[] hierarchy, Dictionary<string, object> payload, List<string> dimensions)
		{
			// For example, {"Screen", "Shop"} tags screen "Shop" and drops the payload and bucket,
			// while {"Screen", "Shop", "Open"} falls through and becomes event "Screen:Shop:Open".
			if (hierarchy.Length == 2 && SCREEN_EVENT.Equals(hierarchy[0]))
			{
				LocalyticsUnity.Localytics.TagScreen(hierarchy[1].ToString());
				return;
			}

			string[] names = new string[hierarchy.Length];
			for (int i = 0; i < hierarchy.Length; ++i)
			{
				names[i] = Stringify(hierarchy[i]);
			}
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			if (payload != null)
			{
				foreach (KeyValuePair<string, object> entry in payload)
				{
					attributes[entry.Key] = Stringify(entry.Value);
				}
			}
			// This is set after the payload is copied, so it overrides any payload entry named
			// "bucket".
			attributes["bucket"] = bucket.ToString();
			LocalyticsUnity.Localytics.TagEvent(string.Join(":", names), attributes);
		}

		public void RegisterPushNotificationDelegate(PushNotificationDelegate handler)
		{
			m_pushDelegates.Add(handler);
		}

		public void DeregisterPushNotificationDelegate(PushNotificationDelegate handler)
		{
			m_pushDelegates.Remove(handler);
		}

		private void OnPushNotificationReceived(Dictionary<string, object> notificationData)
		{
			// Looping over a copy lets a handler register or deregister delegates while being
			// called.
			foreach (PushNotificationDelegate handler in m_pushDelegates.ToArray())
			{
				handler(notificationData);
			}
		}
	}
}
