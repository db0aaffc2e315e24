using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Callbacks looked up by the name the data uses: the class name. When two share a name the
	/// first one listed wins.
	/// </summary>
	public class CallbackableTable<T> where T : class
	{
		Dictionary<string, T> m_callbacks = new Dictionary<string, T>();

		public CallbackableTable(IEnumerable<T> callbacks)
		{
			foreach (T callback in callbacks)
			{
				string name = callback.GetType().Name;
				if (!m_callbacks.ContainsKey(name))
					m_callbacks.Add(name, callback);
			}
		}

		/// <summary>
		/// The callback of that name, or null.
		/// </summary>
		public T this[string name]
		{
			get
			{
				T callback;
				m_callbacks.TryGetValue(name, out callback);
				return callback;
			}
		}
	}
}
