/*
 * Connects the analytics engine to Tapstream by creating a Tapstream instance with a default
 * config, using the API and secret keys from the settings, when the engine starts.
 */
using System;
using PelreTor.Utils;
using System.Collections.Generic;

namespace PelreTor
{
    public class TapstreamEngine : AnalyticsEngine
    {
        public TapstreamEngine(EngineSettings settings, WWWCallHelper callHelper) : base (settings, callHelper) { }

        public override void OnEngineStart()
        {
            var apiKey = Settings.ApiKey;
            var secretKey = Settings.SecretKey;
            // Both keys must be non-empty; if either is null or empty, startup returns without
            // creating any Tapstream instance.
            if (String.IsNullOrEmpty (apiKey) || String.IsNullOrEmpty (secretKey)) return;

            Tapstream.Create(apiKey, secretKey, new Tapstream.Config());
        }

        public override void PostEvent(AnalyticsEngine.Bucket bucket, Object[] hierarchy, Dictionary<string, Object> payload, List<string> dimensions)
        {
        }
    }
}
