using System;
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// Holds every object read from the rules data and finds them by name, id or type; keeps the
	/// game's callbacks and the callback tables rules are run through.
	/// </summary>
	public class RulesManager
	{
		public static RulesManager instance = new RulesManager();
		public static MonoRandom random = new MonoRandom();

		public IGameCallbacks callbacks;
		public CallbackableTable<IAffectCallback> RulesAffectCallbacks;
		public CallbackableTable<ISearchCallback> SearchCallbacks;
		public CallbackableTable<IConditionCallback> ConditionCallbacks;
		public EaseLibrary EaseFunctionCallbacks = new EaseLibrary();
		public List<string> SoundEffectCallbackNames = new List<string>();
		public List<string> SoundAlterCallbackNames = new List<string>();
		public HashSet<string> RegisteredTags = new HashSet<string>();

		List<RuleObject> m_objects = new List<RuleObject>();
		Dictionary<string, List<RuleObject>> m_byName = new Dictionary<string, List<RuleObject>>();
		Dictionary<string, List<RuleObject>> m_byLowerName = new Dictionary<string, List<RuleObject>>();
		Dictionary<int, List<RuleObject>> m_byId = new Dictionary<int, List<RuleObject>>();

		public static RulesManager Instance()
		{
			return instance;
		}

		/// <summary>
		/// Gives the rules the game's callbacks; the data read so far stays.
		/// </summary>
		public static void Init(IGameCallbacks gameCallbacks)
		{
			instance.callbacks = gameCallbacks;
		}

		public static RulesMixin GetRulesMixin(object target)
		{
			return instance.callbacks.GetRulesMixin(target);
		}

		/// <summary>
		/// The object of type T with that name, or null. Names match exactly when caseSensitive,
		/// otherwise in any case.
		/// </summary>
		public T GetByName<T>(string name, bool caseSensitive = false) where T : RuleObject
		{
			return (T)GetByName(name, typeof(T), caseSensitive);
		}

		public RuleObject GetByName(string name, Type type, bool caseSensitive = false)
		{
			if (name == null)
				return null;

			List<RuleObject> named;
			if (caseSensitive ? m_byName.TryGetValue(name, out named) : m_byLowerName.TryGetValue(name.ToLowerInvariant(), out named))
			{
				return named.Find(o => type.IsInstanceOfType(o));
			}
			return null;
		}

		/// <summary>
		/// The object of type T with that id, or null; a missing required one is reported.
		/// </summary>
		public T GetByID<T>(int id, bool Required = true) where T : RuleObject
		{
			List<RuleObject> withId;
			if (m_byId.TryGetValue(id, out withId))
			{
				RuleObject found = withId.Find(o => o is T);
				if (found != null)
					return (T)found;
			}
			if (Required && callbacks != null)
				callbacks.Error("No " + typeof(T).Name + " with id " + id);
			return null;
		}

		public List<T> GetAllOfType<T>() where T : RuleObject
		{
			List<T> all = new List<T>();
			foreach (RuleObject o in m_objects)
			{
				if (o is T)
					all.Add((T)o);
			}
			return all;
		}

		/// <summary>
		/// Makes a read object findable. Objects without a name are still found by id and type.
		/// </summary>
		public void Register(RuleObject o)
		{
			m_objects.Add(o);
			if (!string.IsNullOrEmpty(o.name))
			{
				Index(m_byName, o.name, o);
				Index(m_byLowerName, o.name.ToLowerInvariant(), o);
			}
			if (o.id != 0)
				Index(m_byId, o.id, o);
			RegisteredTags.UnionWith(o.tags);
		}

		static void Index<K>(Dictionary<K, List<RuleObject>> index, K key, RuleObject o)
		{
			List<RuleObject> list;
			if (!index.TryGetValue(key, out list))
			{
				list = new List<RuleObject>();
				index.Add(key, list);
			}
			list.Add(o);
		}
	}
}
