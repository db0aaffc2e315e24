using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Caches enum name lookups so repeated string-to-enum conversions skip reflection. LoadingScreen
/// rebuilds it after the rules XML is read.
/// </summary>
public class ReflectionCache : Singleton<ReflectionCache>
{
	private Dictionary<Type, Dictionary<string, object>> m_enumValues = new Dictionary<Type, Dictionary<string, object>>();

	/// <summary>
	/// The name must be one of T's members, matched exactly.
	/// </summary>
	public T StringToEnum<T>(string name)
	{
		Dictionary<string, object> values;
		if (!m_enumValues.TryGetValue(typeof(T), out values))
		{
			values = new Dictionary<string, object>();
			foreach (object value in Enum.GetValues(typeof(T)))
			{
				values[value.ToString()] = value;
			}
			m_enumValues.Add(typeof(T), values);
		}
		return (T)values[name];
	}
}
