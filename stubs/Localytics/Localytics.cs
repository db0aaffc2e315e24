// Stand-in for the Localytics SDK's Unity binding (analytics and push). Plain: it accepts, and records the screens.
using System;
using System.Collections.Generic;

namespace LocalyticsUnity
{
	public static class Localytics
	{
		public static readonly List<string> Screens = new List<string>();

		public static event Action<Dictionary<string, object>> PushNotificationReceived;

		public static void Integrate(string appKey) { }

		public static void RegisterForPush(string senderId) { }

		public static void TagScreen(string screen) { Screens.Add(screen); }

		public static void TagEvent(string eventName, Dictionary<string, string> attributes)
		{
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
