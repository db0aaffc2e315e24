// Stand-in for the Localytics SDK's Unity binding (analytics and push). Plain: it accepts and records.
using System;
using System.Collections.Generic;

namespace LocalyticsUnity
{
	public static class Localytics
	{
		public static string AppKey { get; private set; }
		public static string PushSenderId { get; private set; }
		public static readonly List<string> Screens = new List<string>();
		public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

		public static event Action<Dictionary<string, object>> PushNotificationReceived;

		public static void Integrate(string appKey) { AppKey = appKey; }

		public static void RegisterForPush(string senderId) { PushSenderId = senderId; }

		public static void TagScreen(string screen) { Screens.Add(screen); }

		public static void TagEvent(string eventName, Dictionary<string, string> attributes)
		{
			Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, attributes));
		}

		// What the device does when a push arrives.
		public static void ReceivePush(Dictionary<string, object> notification)
		{
			if (PushNotificationReceived != null)
			{
				PushNotificationReceived(notification);
			}
		}
	}
}
