using System.Security.Cryptography;
using System.Text;

namespace online.common.services.productkey
{
	/// <summary>
	/// Local check of a product key before it is sent for redemption. A key is groups of five
	/// letters or digits joined by dashes (3x5 or 5x5); its last group is a checksum of the others,
	/// taken as an HMAC-SHA256 keyed with the app's salt.
	/// </summary>
	public static class ProductKeyHelper
	{
		public const string CARNAGE_APP_SALT_BASE64 = "x+8ZPrz7k5AHpZvaxNmqS0Gz2/L2ZTYz";

		public enum ValidationResults
		{
			UnknownFormat,
			InvalidChecksum,
			Valid
		}

		private const string KeyCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		private const int GroupLength = 5;

		public static ProductKeyFormat GetKeyFormat(string key)
		{
			string[] groups = key == null ? new string[0] : key.Split('-');
			foreach (string group in groups)
			{
				if (group.Length != GroupLength)
				{
					return ProductKeyFormat.Undefined;
				}
				foreach (char c in group)
				{
					if (KeyCharacters.IndexOf(c) < 0)
					{
						return ProductKeyFormat.Undefined;
					}
				}
			}
			switch (groups.Length)
			{
			case 3:
				return ProductKeyFormat.KeyFormat_3x5;
			case 5:
				return ProductKeyFormat.KeyFormat_5x5;
			default:
				return ProductKeyFormat.Undefined;
			}
		}

		public static ValidationResults IsKeySignatureValid(byte[] salt, string key)
		{
			if (GetKeyFormat(key) == ProductKeyFormat.Undefined)
			{
				return ValidationResults.UnknownFormat;
			}
			string characters = key.Replace("-", string.Empty);
			string payload = characters.Substring(0, characters.Length - GroupLength);
			string checksum = characters.Substring(characters.Length - GroupLength);
			byte[] hash;
			using (HMACSHA256 hmac = new HMACSHA256(salt))
			{
				hash = hmac.ComputeHash(Encoding.ASCII.GetBytes(payload));
			}
			for (int i = 0; i < GroupLength; ++i)
			{
				if (checksum[i] != KeyCharacters[hash[i] % KeyCharacters.Length])
				{
					return ValidationResults.InvalidChecksum;
				}
			}
			return ValidationResults.Valid;
		}
	}
}
