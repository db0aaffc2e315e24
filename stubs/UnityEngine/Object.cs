// Stand-in for Unity's UnityEngine.Object (engine object model: identity, destruction, cloning, finding).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal static readonly List<Object> s_all = new List<Object>();

		int m_id = ++s_nextId;
		string m_name;
		internal bool m_destroyed;
		internal bool m_pendingDestroy;
		internal bool m_dontDestroy;

		public Object()
		{
			s_all.Add(this);
		}

		public virtual string name
		{
			get { return m_name ?? ""; }
			set { m_name = value; }
		}

		public int GetInstanceID() { return m_id; }

		public override int GetHashCode() { return m_id; }

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_destroyed;
		}

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// --- destruction ---

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) { EngineLoop.DestroyLater(obj, t); return; }
			EngineLoop.MarkDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		// Removes the object for real: behaviours get OnDisable/OnDestroy, children go with their parent.
		internal virtual void DestroyNow()
		{
			m_destroyed = true;
			s_all.Remove(this);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// A component or a non-root object marks its whole root here, while Unity keeps only
			// root GameObjects and only logs a warning when given a child.
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
			else target.m_dontDestroy = true;
		}

		// --- finding ---

		static IEnumerable<Object> Live(Type type)
		{
			return s_all.Where(o => !o.m_destroyed && type.IsInstanceOfType(o)
				&& (!(o is Component c) || c.gameObject.activeInHierarchy)
				&& (!(o is GameObject g) || g.activeInHierarchy)).ToList();
		}

		public static Object FindObjectOfType(Type type) { return Live(type).FirstOrDefault(); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		// The array's element type is the one asked for, so callers may cast it ("as SpawnNode[]").
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Live(type).ToList();
			var result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return Live(typeof(T)).Cast<T>().ToArray(); }

		// --- cloning ---

		public static Object Instantiate(Object original) { return Clone(original); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		static Object Clone(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = GameObject.CloneTree(srcGo, map);
			clone.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is MonoBehaviour)
					foreach (FieldInfo f in SerializedFields(pair.Key.GetType()))
					{
						object value = CopyValue(f.GetValue(pair.Key), map, 0);
						if (value != s_notSerialized) f.SetValue(pair.Value, value);
					}
			if (EngineLoop.s_loading != null) EngineLoop.s_loading.Add(clone);
			else clone.AwakeTree();
			return original is GameObject ? clone : map[original];
		}

		internal virtual Object ShallowCopy()
		{
			var copy = (Object)MemberwiseClone();
			copy.m_id = ++s_nextId;
			s_all.Add(copy);
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		// The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].
		static FieldInfo[] SerializedFields(Type t)
		{
			if (!s_fields.TryGetValue(t, out var f))
			{
				var list = new List<FieldInfo>();
				for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Object); x = x.BaseType)
					foreach (FieldInfo fi in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!fi.IsInitOnly && !fi.IsNotSerialized && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || StandInState(x, fi)))
							list.Add(fi);
				s_fields[t] = f = list.ToArray();
			}
			return f;
		}

		// The stand-ins keep in auto-properties what the real components serialize (a label's text...).
		static bool StandInState(Type declaring, FieldInfo fi)
		{
			return declaring.Assembly == typeof(Object).Assembly && fi.Name.EndsWith(">k__BackingField");
		}

		// As Unity's Instantiate copies a value: references into the cloned tree point to the clones; arrays,
		// lists and [Serializable] classes are copied deeply; what Unity doesn't serialize keeps the new script's own value.
		static readonly object s_notSerialized = new object();

		static object Copied(object v, object copy) { return copy == s_notSerialized ? v : copy; }

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				// A null stays null in the copy, while Unity's serializer gives a null field of a
				// plain [Serializable] class a fresh default instance.
				case null:
					return null;
				case Object uo:
					return map.TryGetValue(uo, out Object n) ? n : uo;
				case string _:
					return v;
				case Array arr when arr.Rank == 1:
					var a = (Array)arr.Clone();
					for (int i = 0; i < a.Length; i++) a.SetValue(Copied(a.GetValue(i), CopyValue(a.GetValue(i), map, depth + 1)), i);
					return a;
			}
			Type t = v.GetType();
			// Every struct is copied whole, while Unity copies a custom struct only when it is
			// marked [Serializable].
			if (t.IsValueType) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) list.Add(Copied(e, CopyValue(e, map, depth + 1)));
				return list;
			}
			if (!t.IsSerializable || depth > 7 || typeof(Delegate).IsAssignableFrom(t) || v is IEnumerable) return s_notSerialized;
			// The copy keeps the runtime type of the value. Unity serializes a plain class field
			// as its declared type, so a derived instance comes back as the base class.
			object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
				foreach (FieldInfo fi in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					fi.SetValue(copy, fi.IsNotSerialized ? null : Copied(fi.GetValue(v), CopyValue(fi.GetValue(v), map, depth + 1)));
			return copy;
		}
	}
}
