using System.Text;

namespace PelreTor
{
	/// <summary>
	/// An amount of a named currency, as purchase and reward events carry it.
	/// </summary>
	public class CurrencyAmount
	{
		public string Name;
		public int Amount;

		public CurrencyAmount(string name, int amount)
		{
			Name = name;
			Amount = amount;
		}

		/// <summary>
		/// The name as analytics services take it: upper case, letters and digits only, words
		/// joined by '_' ("Gold Coins" gives "GOLD_COINS").
		/// </summary>
		public string GetCorrectedName()
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in Name.Trim())
			{
				if (char.IsLetterOrDigit(c))
				{
					sb.Append(char.ToUpperInvariant(c));
				}
				else if (sb.Length > 0 && sb[sb.Length - 1] != '_')
				{
					sb.Append('_');
				}
			}
			return sb.ToString().TrimEnd('_');
		}

		public override string ToString()
		{
			return Amount + " " + GetCorrectedName();
		}
	}
}
