using System.Text;

namespace TalviNia
{
	/// <summary>
	/// Turns the escape sequences data text is written with (\n, \t, \\, \") into the characters.
	/// </summary>
	public static class ConvertEscapeChars
	{
		public static string Substitute(string text)
		{
			if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0)
			{
				return text;
			}

			StringBuilder sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; ++i)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					char next = text[++i];
					switch (next)
					{
						case 'n': sb.Append('\n'); break;
						case 't': sb.Append('\t'); break;
						case 'r': sb.Append('\r'); break;
						default: sb.Append(next); break;
					}
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
