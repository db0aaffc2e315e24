// Stand-in for JsonFx's JsonWriter (objects to JSON text), handing the writing on to System.Text.Json's Utf8JsonWriter.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		readonly StringBuilder m_output;
		readonly JsonWriterSettings m_settings;

		public JsonWriter(StringBuilder output) : this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			m_output = output;
			m_settings = settings;
		}

		/// <summary>Dictionaries become objects, other collections arrays, enums their names, and plain objects
		/// their public fields and properties.</summary>
		public void Write(object value)
		{
			var options = new JsonWriterOptions { Indented = m_settings.PrettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, options))
				{
					WriteValue(writer, value);
				}
				m_output.Append(Encoding.UTF8.GetString(stream.ToArray()));
			}
		}

		static void WriteValue(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null: w.WriteNullValue(); return;
				case string s: w.WriteStringValue(s); return;
				case bool b: w.WriteBooleanValue(b); return;
				case Enum e: w.WriteStringValue(e.ToString()); return;
				case char c: w.WriteStringValue(c.ToString()); return;
				case DateTime d: w.WriteStringValue(d.ToUniversalTime()); return;
				case float f: w.WriteNumberValue(f); return;
				case double d: w.WriteNumberValue(d); return;
				case decimal m: w.WriteNumberValue(m); return;
				case ulong u: w.WriteNumberValue(u); return;
				case sbyte or byte or short or ushort or int or uint or long: w.WriteNumberValue(Convert.ToInt64(value)); return;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						w.WritePropertyName(Convert.ToString(entry.Key));
						WriteValue(w, entry.Value);
					}
					w.WriteEndObject();
					return;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (object item in list)
					{
						WriteValue(w, item);
					}
					w.WriteEndArray();
					return;
			}
			w.WriteStartObject();
			Type type = value.GetType();
			foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (p.CanRead && p.GetIndexParameters().Length == 0)
				{
					w.WritePropertyName(p.Name);
					WriteValue(w, p.GetValue(value));
				}
			}
			foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(value));
			}
			w.WriteEndObject();
		}
	}
}
