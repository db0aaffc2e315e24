using System;
using System.Collections.Generic;

namespace Utilities
{
	public static class EnumHelper
	{
		/// <summary>
		/// Every value of the enum, in declaration order.
		/// </summary>
		public static List<T> EnumToList<T>()
		{
			List<T> values = new List<T>();
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				values.Add(value);
			}
			return values;
		}
	}
}
