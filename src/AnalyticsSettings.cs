/*
 * Supplies fixed account identifiers for several analytics and attribution engines through static
 * read-only properties. It also has three factory methods that pass those values, together with
 * the value of PlatformInfo.GetVersion, into the matching EngineSettings builders. Each factory
 * call asks PlatformInfo.GetVersion for the version again.
 */
using System;
using UnityEngine;
using PelreTor;

    /// <summary>
    /// This is the factory for analytics engines and settings.
    /// </summary>
	public class AnalyticsSettings
    {
        public static string LocalyticsApiKey { get { return "YOUR_LOCALYTICS_API_KEY"; } }
	    public static string PushNotificationKey { get { return "YOUR_PUSH_SENDER_ID"; } }
		
		public static string HasOffersAdvertiserId { get { return "YOUR_HASOFFERS_ADVERTISER_ID"; } }
		public static string HasOffersConversionKey { get { return "YOUR_HASOFFERS_CONVERSION_KEY"; } }
	
		public static string TapstreamAccountName { get { return "YOUR_TAPSTREAM_ACCOUNT"; } }
		public static string TapstreamSdkSecret { get { return "YOUR_TAPSTREAM_SDK_SECRET"; } }
		
        /// <summary>
        /// These four conversion properties are read by none of the factory methods in this class.
        /// </summary>
        public static string GoogleAdWordsConversionId { get { return String.Empty; } }
        public static string GoogleAdWordsLabel { get { return String.Empty; } }
        public static string GoogleAdWordsValue { get { return String.Empty; } }
        public static bool   GoogleAdWordsIsRepeatable { get { return false; } }
       
        public static EngineSettings MakeLocalyticsEngine()
        {
            // Argument order differs between the factories: here the version is second and the
            // push key third, while the other two builders take the version last.
            return EngineSettings.Localytics(LocalyticsApiKey, PlatformInfo.GetVersion(), PushNotificationKey);
        }
       
        public static EngineSettings MakeHasOffersEngine()
        {
            // The advertiser id comes first and the conversion key second, matching the order of
            // the two properties above.
            return EngineSettings.HasOffers(HasOffersAdvertiserId, HasOffersConversionKey, PlatformInfo.GetVersion());
        }
       
        public static EngineSettings MakeTapstreamEngine()
        {
            return EngineSettings.TapStream(TapstreamAccountName, TapstreamSdkSecret, PlatformInfo.GetVersion());
        }
    }
