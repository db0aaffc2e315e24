/*
 * Sends game analytics events as signed JSON over HTTP through a call helper. The abstract base
 * holds the settings, a currency exchange-rate table shared by every engine, and request overloads
 * that forward to the helper as JSON calls. The GameAnalytics subclass maps each bucket to a
 * quality, design or business event and adds user, session, build and event-id fields. It then
 * serializes the payload, signs it with an MD5 hash of the body plus the secret key, and posts it
 * to a URL built from the API version, game key and event type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using JsonFx.Json;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;

namespace PelreTor
{
	public abstract class AnalyticsEngine
	{
		// Constants
		public enum Bucket { Session, Purchase, Reward, Design, Quality, Business, User }
		
		
		protected EngineSettings _settings;
		
		/// <summary>
		/// Static, so rates set through any engine are visible to all of them.
		/// </summary>
		protected static Dictionary<string, float> _exchangeRates = new Dictionary<string, float>();
		
		public AnalyticsEngine( EngineSettings settings, WWWCallHelper callHelper ) {
			_settings = settings;
			_callHelper = callHelper;
		}
	
		public void Start() {
			OnEngineStart();
		}
		
		public abstract void OnEngineStart();
		public abstract void PostEvent( Bucket bucket, object[] hierarchy, Dictionary<string, object> payload, List<string> dimensions );
	

		/// <summary>
		/// Inserts or overwrites, so setting the same code twice keeps only the last rate.
		/// </summary>
		public static void SetExchangeRate( string currencyCode, float exchangeRate ) {
			if ( _exchangeRates.ContainsKey( currencyCode ) ) {
				_exchangeRates[ currencyCode ] = exchangeRate;
			} else {
				_exchangeRates.Add( currencyCode, exchangeRate );
			}
		}
		
		/// <summary>
		/// Returns -1 for an unknown code, so callers must treat a negative result as "no rate".
		/// </summary>
		public static float GetExchangeRate( string currencyCode ) {
			if ( _exchangeRates.ContainsKey( currencyCode ) ) {
				return _exchangeRates[ currencyCode ];
			}
			return -1;
		}


		#region WWW
		private WWWCallHelper _callHelper;

		public bool Debug { get { return _settings.Debug; } }
		public EngineSettings Settings { get { return _settings; } }
		
		/// <summary>
		/// The overloads without a callback send the request without waiting for a response, and
		/// every overload asks the helper for a JSON response.
		/// </summary>
		public void Request( string url, WWWForm form ) {
			_callHelper.Call( url, null, form, WWWCallHelper.FileType.json, null );
		}

		public void Request( string url, WWWForm form, WWWCallHelper.CallResponse callback ) {
			_callHelper.Call( url, callback, form, WWWCallHelper.FileType.json, null );
		}

		public void Request( string url, byte[] data, Hashtable headers ) {
			_callHelper.Call( url, null, data, headers, WWWCallHelper.FileType.json, null );
		}

		public void Request( string url, byte[] data, Hashtable headers, WWWCallHelper.CallResponse callback ) {
			_callHelper.Call( url, callback, data, headers, WWWCallHelper.FileType.json, null );
		}

		/// <summary>
		/// Integers are zero-padded to at least four digits and floats to four integer digits plus
		/// two decimals. For example, 7 becomes "0007", 3.5 becomes "0003.50", and any other type
		/// uses ToString.
		/// </summary>
		public static string Stringify(object o) {
			Type t = o.GetType();
			if(t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong))
				return string.Format("{0:0000}", o);
			if(t == typeof(double) || t == typeof(float))
				return string.Format ("{0:0000.00}", o);
			return o.ToString();
		}
		#endregion
	}
	
		
	public class GameAnalyticsEngine : AnalyticsEngine {
		string _sessionId;
		/// <summary>
		/// Both keys are checked before the session id is made, so an invalid configuration throws
		/// ArgumentException and no session is created.
		/// </summary>
		public GameAnalyticsEngine( EngineSettings settings, WWWCallHelper callHelper ) : base(settings, callHelper) {
			if ( String.IsNullOrEmpty( settings.GameKey ) ) {
				throw new ArgumentException( "GameAnalytics GameKey must not be null or empty." );
			}
			if ( String.IsNullOrEmpty( settings.ApiKey ) ) {
				throw new ArgumentException( "GameAnalytics ApiKey must not be null or empty." );
			}
			_sessionId = GenerateSessionId ();
		}
		
		public override void PostEvent( Bucket bucket, object[] hierarchy, Dictionary<string, object> payload, List<string> dimensions ) {
			switch ( bucket ) {
				case Bucket.Quality:
					// Requires a "message" key in the payload; without it the dictionary lookup
					// throws.
					PostQualityEvent(hierarchy, payload["message"].ToString () );
					break;

				case Bucket.Design:
				case Bucket.Session:
					// Session and design events both post a value of 0 and ignore the payload.
					// Other buckets, such as Reward or User, post nothing.
					PostDesignEvent(hierarchy, 0);
					break;

				case Bucket.Purchase:
					// Requires the payload to hold a CurrencyAmount under "currency_cost". The
					// quantity's text must parse as an Int32, or Parse throws.
					PostPurchaseEvent(((CurrencyAmount)payload["currency_cost"]).GetCorrectedName().ToString(), payload["sku"].ToString(), Int32.Parse(payload["quantity"].ToString()));
					break;
			}
		}
		
		public override void OnEngineStart() {
		}

		void PostPurchaseEvent(string currency, string sku, int amount)
		{
			object[] hierarchy = {"Business", "Purchase", sku};
			PostBusinessEvent(hierarchy, currency, amount);
		}

		void PostBusinessEvent(object[] hierarchy, string currency, int amount)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["currency"] = currency;
			payload["amount"] = amount.ToString();
			PostGameAnalyticsEvent("business", hierarchy, payload);
		}
		
		void PostQualityEvent(object[] hierarchy, string message)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["message"] = message;
			PostGameAnalyticsEvent("quality", hierarchy, payload);
		}

		void PostDesignEvent(object[] hierarchy, float value)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["value"] = value.ToString();
			PostGameAnalyticsEvent("design", hierarchy, payload);
		}
		
		/// <summary>
		/// Appends the milliseconds since 1970 to the user id. Because TotalMilliseconds is a
		/// double, its text may include a fractional part.
		/// </summary>
		public static string GenerateSessionId()
		{
			DateTime utc = DateTime.UtcNow;
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
			TimeSpan since = utc - epoch;
			return Analytics.Instance.User.Id + since.TotalMilliseconds.ToString();
		}
		
		/// <summary>
		/// Produces 32 lowercase hex characters, two per MD5 byte, computed over the message
		/// followed by the secret key.
		/// </summary>
		string GetAuthHash(string message)
		{
			byte[] bsuff = Encoding.Default.GetBytes(message + _settings.SecretKey);
			MD5 md5 = new MD5CryptoServiceProvider ();
			byte[] auth = md5.ComputeHash (bsuff);
			string authHash = string.Empty;
			foreach (byte x in auth) {
				authHash += string.Format ("{0:x2}", x);
			}
			return authHash;
		}
		
		/// <summary>
		/// Overwrites any caller-supplied user_id, session_id, build and event_id entries in the
		/// payload.
		/// </summary>
		void PostGameAnalyticsEvent(string type /* business, quality, etc */, object[] hierarchy, Dictionary<string, object> payload)
		{ 
			payload["user_id"] = Analytics.Instance.User.Id;
			payload["session_id"] = _sessionId;
			payload["build"] = _settings.AppVersion;
			// A hierarchy such as {"Business","Purchase","sword"} becomes
			// "Business:Purchase:sword", and an int element 3 becomes "0003".
			payload["event_id"] = string.Join(":", hierarchy.Select(o => Stringify(o)).ToArray());
			
			StringBuilder sb = new StringBuilder();
			JsonWriter jsonWriter = new JsonWriter(sb);
			jsonWriter.Write(payload);
			string message = sb.ToString();
			
			Hashtable headers = new Hashtable();
			headers["Content-Type"] = "application/json";
			// The hash covers the exact serialized string sent as the body, so the payload must
			// not change between hashing and sending.
			headers["Authorization"] = GetAuthHash(message);
			
			string urlpattern = @"http://api.gameanalytics.com/{0}/{1}/{2}";
			string url = CarnageOnlineManager.ServerURL(string.Format (urlpattern, _settings.ApiVersion, _settings.GameKey, type ));
			Request( url, Encoding.UTF8.GetBytes( message ), headers);
		}
	}
}
