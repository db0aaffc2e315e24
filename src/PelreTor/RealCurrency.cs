using System.Collections.Generic;

namespace PelreTor
{
	/// <summary>
	/// ISO 4217 currency codes by their numeric code, for the currencies the stores report.
	/// </summary>
	public static class RealCurrency
	{
		private static readonly Dictionary<int, string> s_codes = new Dictionary<int, string>
		{
			{ 36, "AUD" }, { 124, "CAD" }, { 156, "CNY" }, { 208, "DKK" }, { 344, "HKD" },
			{ 356, "INR" }, { 392, "JPY" }, { 410, "KRW" }, { 484, "MXN" }, { 554, "NZD" },
			{ 578, "NOK" }, { 643, "RUB" }, { 702, "SGD" }, { 752, "SEK" }, { 756, "CHF" },
			{ 826, "GBP" }, { 840, "USD" }, { 949, "TRY" }, { 978, "EUR" }, { 985, "PLN" },
			{ 986, "BRL" }
		};

		/// <summary>
		/// An empty string for a code not in the table.
		/// </summary>
		public static string GetCurrencyCodeFromNumber(int number)
		{
			string code;
			return s_codes.TryGetValue(number, out code) ? code : string.Empty;
		}
	}
}
