using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Utilities
{
	public static class StringParseHelper
	{
		/// <summary>
		/// Reads "x,y,z" (parentheses and spaces allowed); missing or empty text gives zero.
		/// </summary>
		public static Vector3 ParseVector3(string text)
		{
			float[] values = new float[3];
			if (!string.IsNullOrEmpty(text))
			{
				string[] parts = text.Trim('(', ')', ' ').Split(',');
				for (int i = 0; i < parts.Length && i < 3; ++i)
				{
					values[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
				}
			}
			return new Vector3(values[0], values[1], values[2]);
		}

		/// <summary>
		/// Splits text into lines of at most maxLength characters, breaking between words; a word
		/// longer than a line gets a line of its own.
		/// </summary>
		public static List<string> Truncate(string text, int maxLength)
		{
			List<string> lines = new List<string>();
			string line = string.Empty;
			foreach (string word in text.Split(' '))
			{
				if (line.Length > 0 && line.Length + 1 + word.Length > maxLength)
				{
					lines.Add(line);
					line = string.Empty;
				}
				line = line.Length > 0 ? line + " " + word : word;
			}
			if (line.Length > 0)
			{
				lines.Add(line);
			}
			return lines;
		}
	}
}
