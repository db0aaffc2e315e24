/*
 * Starts MAT session measurement for the current analytics user once both the game key and API key
 * are set.
 */
using System.Collections.Generic;
using MatWp8;

namespace PelreTor {
	public class HasOffersEngine : AnalyticsEngine {
		public HasOffersEngine(EngineSettings settings, WWWCallHelper callHelper) : base(settings, callHelper) {
		}

		public override void OnEngineStart() {
			User user = Analytics.Instance.User;

			//initialize MAT
			string apiKey = Settings.ApiKey;
			string gameKey = Settings.GameKey;

			// If either key is null or empty, no MAT call is made and no session is measured.
			if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(gameKey))
				return;

			// The user id is set after Init and before MeasureSession.
			MATBinding.Init(gameKey, apiKey);
			MATBinding.SetUserId(user.Id);

			MATBinding.MeasureSession();
		}

		public override void PostEvent(AnalyticsEngine.Bucket bucket, object[] hierarchy, Dictionary<string, object> payload, List<string> dimensions) {
		}
	}
}
