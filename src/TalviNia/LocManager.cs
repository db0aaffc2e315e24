using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// The strings of the current language, read from Resources/Strings/&lt;language&gt; (lines of
	/// key=value; lines starting with # are comments). An unknown id reads as the id itself.
	/// </summary>
	public class LocManager : Singleton<LocManager>
	{
		public const string STRINGS_PATH = "Strings/";
		public const string LANGUAGE_PREF = "language";
		public const string DEFAULT_LANGUAGE = "en";

		private Dictionary<string, string> m_strings = new Dictionary<string, string>();

		public void Initialize()
		{
			LoadLanguage(PlayerPrefs.GetString(LANGUAGE_PREF, DEFAULT_LANGUAGE));
		}

		/// <summary>
		/// A language without a strings file falls back to the default one.
		/// </summary>
		public void LoadLanguage(string language)
		{
			TextAsset file = Resources.Load<TextAsset>(STRINGS_PATH + language);
			if (file == null)
			{
				language = DEFAULT_LANGUAGE;
				file = Resources.Load<TextAsset>(STRINGS_PATH + language);
			}
			m_strings.Clear();

			foreach (string rawLine in file.text.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				int separator = line.IndexOf('=');
				if (line.StartsWith("#") || separator <= 0)
				{
					continue;
				}
				m_strings[line.Substring(0, separator).Trim()] = ConvertEscapeChars.Substitute(line.Substring(separator + 1));
			}
		}

		public string GetLocString(string id)
		{
			string text;
			if (id != null && m_strings.TryGetValue(id, out text))
			{
				return text;
			}
			return id;
		}

		/// <summary>
		/// Fills the string's {0}, {1}... with args.
		/// </summary>
		public string GetLocString(string id, string[] args)
		{
			return string.Format(GetLocString(id), args);
		}

		/// <summary>
		/// Replaces each sources[i] in the string with substitutions[i], e.g. "$" with a name.
		/// </summary>
		public string GetSubstitutedLocString(string id, string[] sources, string[] substitutions, bool toUpper = false)
		{
			string text = GetLocString(id);
			for (int i = 0; i < sources.Length && i < substitutions.Length; ++i)
			{
				text = text.Replace(sources[i], substitutions[i]);
			}
			return toUpper ? text.ToUpper() : text;
		}
	}
}
