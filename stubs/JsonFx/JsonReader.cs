// Stand-in for JsonFx's JsonReader (JSON text to JsonFx's shapes), handing the parsing on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		static readonly JsonDocumentOptions s_options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		readonly TextReader m_input;

		public JsonReader(TextReader input)
		{
			m_input = input;
		}

		/// <summary>Objects come back as Dictionary&lt;string,object&gt;, arrays as typed arrays when every item shares a type
		/// (else object[]), numbers as int, long or double, and empty text as null.</summary>
		public object Deserialize()
		{
			return Deserialize(m_input.ReadToEnd());
		}

		public static object Deserialize(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return null;
			}
			using (JsonDocument doc = JsonDocument.Parse(value, s_options))
			{
				return ToValue(doc.RootElement);
			}
		}

		static object ToValue(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = ToValue(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					return ToArray(e);
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					int i;
					long l;
					if (e.TryGetInt32(out i)) return i;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		// JsonFx's rule: items of one common type give an array of that type (nulls allowed for reference types).
		static Array ToArray(JsonElement e)
		{
			var items = new List<object>();
			Type itemType = null;
			bool itemTypeSet = false;
			foreach (JsonElement item in e.EnumerateArray())
			{
				object value = ToValue(item);
				items.Add(value);
				if (value == null)
				{
					if (itemType != null && itemType.IsValueType)
					{
						itemType = null;
					}
					itemTypeSet = true;
				}
				else if (itemType != null && !itemType.IsAssignableFrom(value.GetType()))
				{
					if (value.GetType().IsAssignableFrom(itemType))
					{
						itemType = value.GetType();
					}
					else
					{
						itemType = null;
						itemTypeSet = true;
					}
				}
				else if (!itemTypeSet)
				{
					itemType = value.GetType();
					itemTypeSet = true;
				}
			}
			if (itemType == null || itemType == typeof(object))
			{
				return items.ToArray();
			}
			Array array = Array.CreateInstance(itemType, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				array.SetValue(items[i], i);
			}
			return array;
		}
	}
}
