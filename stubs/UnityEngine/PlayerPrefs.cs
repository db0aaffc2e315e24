// Stand-in for Unity's PlayerPrefs: typed key/values kept in a file in the persistent data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_file;

		static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
				if (s_values == null || file != s_file)
				{
					s_file = file;
					s_values = new Dictionary<string, object>();
					if (File.Exists(file))
						foreach (string line in File.ReadAllLines(file))
						{
							string[] p = line.Split('\t');
							if (p.Length != 3) continue;
							string key = Uri.UnescapeDataString(p[1]), value = Uri.UnescapeDataString(p[2]);
							s_values[key] = p[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
								: p[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
						}
				}
				return s_values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			// Each Set rewrites the whole file at once, while Unity keeps changes in memory until
			// Save is called or the application quits.
			Save();
		}

		static T Get<T>(string key, T defaultValue)
		{
			return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }

		public static void SetFloat(string key, float value) { Set(key, value); }

		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }

		public static float GetFloat(string key) { return Get(key, 0f); }

		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void Save()
		{
			Dictionary<string, object> values = Values;
			File.WriteAllLines(s_file, values.Select(kv =>
				(kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t"
				+ Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
		}

		// Forgets what was read, so the file is read again (between tests).
		internal static void Reset() { s_values = null; }
	}
}
