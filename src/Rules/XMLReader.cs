using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// Reads data files from Resources (paths relative to it, with or without the extension).
	/// Rules data is read by reflection into the rules classes and registered with the
	/// RulesManager: an element names a field of its parent, or a class (a list item, or the value
	/// of the parent's field of that class); attributes set fields, where a field holding a rules object
	/// (or a list of them) takes names, resolved once the whole file is read; ref="name" does the
	/// same for an element.
	/// </summary>
	public class XMLReader
	{
		static Dictionary<string, Type> s_types;

		int m_total;
		int m_read;

		/// <summary>
		/// Reads a file into T with the XmlSerializer.
		/// </summary>
		public static T ReadXmlFile<T>(string path)
		{
			using (StringReader reader = new StringReader(Load(path)))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Reads a rules data file one top level object a step, then resolves the names it used.
		/// </summary>
		public IEnumerator ReadXMLCoroutine(string path, Type rootType)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(Load(path));
			GameData data = (GameData)Activator.CreateInstance(rootType);

			List<XmlElement> elements = Elements(document.DocumentElement);
			m_total = elements.Count + 1;
			m_read = 0;
			foreach (XmlElement element in elements)
			{
				data.objects.Add((RuleObject)Read(element, typeof(RuleObject)));
				++m_read;
				yield return null;
			}

			HashSet<object> visited = new HashSet<object>();
			foreach (RuleObject o in data.objects)
			{
				Resolve(o, visited);
			}
			++m_read;
		}

		public float GetPercentComplete()
		{
			return m_total == 0 ? 0f : (float)m_read / m_total;
		}

		static string Load(string path)
		{
			string resource = Path.ChangeExtension(path, null);
			TextAsset asset = Resources.Load<TextAsset>(resource);
			if (asset == null)
				throw new FileNotFoundException("No data file in Resources at " + resource);
			return asset.text;
		}

		static List<XmlElement> Elements(XmlElement parent)
		{
			List<XmlElement> elements = new List<XmlElement>();
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement)
					elements.Add((XmlElement)node);
			}
			return elements;
		}

		static Type ClassNamed(string name, Type declared)
		{
			if (s_types == null)
			{
				s_types = new Dictionary<string, Type>();
				foreach (Type t in typeof(RuleObject).Assembly.GetTypes())
				{
					bool callback = typeof(IAffectCallback).IsAssignableFrom(t) || typeof(IConditionCallback).IsAssignableFrom(t) || typeof(ISearchCallback).IsAssignableFrom(t);
					if ((t.IsPublic || t.IsNestedPublic) && !callback)
						s_types[t.Name] = t;
				}
			}
			Type type;
			return (s_types.TryGetValue(name, out type) && declared.IsAssignableFrom(type)) ? type : declared;
		}

		static Type ItemType(Type listType)
		{
			for (Type t = listType; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					return t.GetGenericArguments()[0];
			}
			return null;
		}

		static bool IsValue(Type t)
		{
			return t == typeof(string) || t.IsPrimitive || t.IsEnum || t == typeof(Tags) || (ItemType(t) != null && IsValue(ItemType(t)));
		}

		static object Read(XmlElement element, Type declared)
		{
			Type type = ClassNamed(element.Name, declared);
			if (IsValue(type))
				return Parse(element.InnerText, type);

			object o = Activator.CreateInstance(type);
			if (o is KeyValueData)
			{
				foreach (XmlAttribute attribute in element.Attributes)
					((KeyValueData)o).Add(attribute.Name, attribute.Value);
				return o;
			}

			Type itemType = ItemType(type);
			foreach (XmlAttribute attribute in element.Attributes)
			{
				if (attribute.Name == "ref")
					((RuleObject)o).refName = attribute.Value;
				else
					Set(o, attribute.Name, attribute.Value, null);
			}
			foreach (XmlElement child in Elements(element))
			{
				if (itemType != null)
					((IList)o).Add(Read(child, itemType));
				else
					Set(o, child.Name, null, child);
			}

			RuleObject ruleObject = o as RuleObject;
			if (ruleObject != null && ruleObject.refName == null)
				RulesManager.instance.Register(ruleObject);
			return o;
		}

		static void Set(object o, string fieldName, string text, XmlElement element)
		{
			FieldInfo field = o.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
			if (field == null && element != null)
			{
				Type named = ClassNamed(fieldName, typeof(object));
				field = Array.Find(o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance), f => named != typeof(object) && f.FieldType.IsAssignableFrom(named));
			}
			if (field == null)
				throw new XmlException(o.GetType().Name + " has no field " + fieldName);
			field.SetValue(o, element != null ? Read(element, field.FieldType) : Parse(text, field.FieldType));
		}

		/// <summary>
		/// A value written as text. Lists are comma separated; rules objects are names to resolve; a
		/// LocString is its id.
		/// </summary>
		static object Parse(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type.IsPrimitive)
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			if (type == typeof(Tags))
				return new Tags(text);
			if (type == typeof(LocString))
				return new LocString { id = text };
			if (typeof(RuleObject).IsAssignableFrom(type))
			{
				RuleObject reference = (RuleObject)Activator.CreateInstance(type);
				reference.refName = text.Trim();
				return reference;
			}

			Type itemType = ItemType(type);
			if (itemType == null)
				throw new XmlException(type.Name + " cannot be written as text");
			IList list = (IList)Activator.CreateInstance(type);
			foreach (string item in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				list.Add(Parse(item.Trim(), itemType));
			return list;
		}

		/// <summary>
		/// Puts the named objects in place of the references to them, everywhere under o.
		/// </summary>
		static void Resolve(object o, HashSet<object> visited)
		{
			if (!visited.Add(o))
				return;

			IList list = o as IList;
			if (list != null)
			{
				for (int i = 0; i < list.Count; ++i)
				{
					list[i] = Resolved(list[i], visited);
				}
				return;
			}
			foreach (FieldInfo field in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				object value = field.GetValue(o);
				object resolved = Resolved(value, visited);
				if (resolved != value)
					field.SetValue(o, resolved);
			}
		}

		static object Resolved(object value, HashSet<object> visited)
		{
			if (value == null || value is string || value.GetType().IsValueType || value is Tags)
				return value;

			RuleObject reference = value as RuleObject;
			if (reference != null && reference.refName != null)
			{
				RuleObject named = RulesManager.instance.GetByName(reference.refName, reference.GetType(), true);
				if (named == null)
					throw new XmlException("No " + reference.GetType().Name + " named " + reference.refName);
				return named;
			}
			if (value.GetType().Assembly == typeof(RuleObject).Assembly || value is IList)
				Resolve(value, visited);
			return value;
		}
	}
}
