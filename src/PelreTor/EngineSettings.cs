namespace PelreTor
{
	/// <summary>
	/// The keys and build version one analytics engine is started with; the static methods make
	/// the settings of each kind of engine.
	/// </summary>
	public class EngineSettings
	{
		public bool Debug = false;
		public string GameKey = string.Empty;
		public string ApiKey = string.Empty;
		public string SecretKey = string.Empty;
		public string ApiVersion = "1";
		public string AppVersion = string.Empty;
		public string PushSenderId = string.Empty;

		public static EngineSettings Localytics(string apiKey, string appVersion, string pushSenderId)
		{
			EngineSettings settings = new EngineSettings();
			settings.ApiKey = apiKey;
			settings.AppVersion = appVersion;
			settings.PushSenderId = pushSenderId;
			return settings;
		}

		/// <summary>
		/// The advertiser id is the engine's game key and the conversion key its API key.
		/// </summary>
		public static EngineSettings HasOffers(string advertiserId, string conversionKey, string appVersion)
		{
			EngineSettings settings = new EngineSettings();
			settings.GameKey = advertiserId;
			settings.ApiKey = conversionKey;
			settings.AppVersion = appVersion;
			return settings;
		}

		public static EngineSettings TapStream(string accountName, string sdkSecret, string appVersion)
		{
			EngineSettings settings = new EngineSettings();
			settings.ApiKey = accountName;
			settings.SecretKey = sdkSecret;
			settings.AppVersion = appVersion;
			return settings;
		}
	}
}
