// Stand-in for Unity's GameObject (engine object model: components, activation, messages, lookup).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		bool m_activeSelf = true;
		internal bool m_wasActive;
		internal bool m_cloning;
		internal bool m_isAsset;
		internal bool m_dying;
		Transform m_transform;

		/// <summary>
		/// Any string is accepted as a tag here, and CompareTag and FindGameObjectsWithTag only
		/// compare strings, whereas Unity reports an error for a tag not defined in the project's
		/// tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept as the layer here, whereas Unity accepts only layers 0 to 31 and logs an
		/// error for other values.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components) : this(name, EngineLoop.s_loading == null)
		{
			EngineLoop.s_loading?.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool live)
		{
			this.name = name;
			m_transform = new Transform();
			Attach(m_transform);
			m_wasActive = live;
			m_cloning = !live;
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return m_transform; } }

		public Light light { get { return GetComponent<Light>(); } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get { return m_activeSelf && !m_isAsset && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			RefreshActive();
		}

		// Sends OnEnable/OnDisable (and the first Awake) to the subtree whose active-in-hierarchy state changed.
		internal void RefreshActive()
		{
			if (m_cloning || m_destroyed) return;
			bool now = activeInHierarchy;
			if (now != m_wasActive)
			{
				m_wasActive = now;
				foreach (Component c in m_components.ToArray())
				{
					if (!(c is Behaviour b) || c.m_destroyed) continue;
					if (now) EngineLoop.Activate(b);
					else EngineLoop.Deactivate(b);
				}
			}
			foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.RefreshActive();
		}

		// After cloning or loading: the new tree comes alive the way a freshly loaded one does.
		internal void AwakeTree()
		{
			Wake(new HashSet<GameObject> { this });
		}

		internal static void Wake(HashSet<GameObject> created)
		{
			foreach (GameObject g in created) g.Dormant(false);
			foreach (GameObject g in created)
				if (g.m_transform.m_parent == null || !created.Contains(g.m_transform.m_parent.gameObject)) g.RefreshActive();
		}

		// A dormant tree (being built, or a loaded asset) gets no lifecycle messages.
		internal void Dormant(bool asset)
		{
			m_cloning = asset;
			m_isAsset = asset;
			m_wasActive = false;
			foreach (Transform child in m_transform.m_children) child.gameObject.Dormant(asset);
		}

		internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false);
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_activeSelf = src.m_activeSelf;
			map[src] = go;
			Transform t = go.m_transform, st = src.m_transform;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				Component copy;
				if (c is MonoBehaviour mb)
				{
					// a new script: its own fields start as the class sets them; Object.Clone copies the serialized ones
					copy = (Component)Activator.CreateInstance(c.GetType());
					((Behaviour)copy).m_enabled = mb.enabled;
				}
				else
				{
					copy = (Component)c.ShallowCopy();
					copy.ResetEngineState();
				}
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.m_children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.m_transform.m_parent = t;
				t.m_children.Add(cc.m_transform);
			}
			return go;
		}

		void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
		}

		// --- components ---

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			Attach(c);
			// Only the first type of each RequireComponent attribute is added here, whereas Unity
			// also adds the second and third types that the attribute can name.
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { rc.m_Type0 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			if (c is Behaviour b && m_wasActive && !m_cloning) EngineLoop.Activate(b);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className) { return AddComponent(FindType(className)); }

		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		internal static Type FindType(string name)
		{
			if (!s_types.TryGetValue(name, out Type t))
			{
				t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
					.FirstOrDefault(x => typeof(Component).IsAssignableFrom(x) && (x.Name == name || x.FullName == name));
				if (t != null) s_types[name] = t;
			}
			return t;
		}

		internal IEnumerable<Component> Live(Type type)
		{
			return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c));
		}

		public Component GetComponent(Type type) { return Live(type).FirstOrDefault(); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			return m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
		}

		public T[] GetComponents<T>() { return Live(typeof(T)).Cast<T>().ToArray(); }

		IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in m_transform.m_children.ToArray())
				foreach (GameObject g in child.gameObject.Tree(includeInactive)) yield return g;
		}

		IEnumerable<GameObject> Ancestors()
		{
			for (Transform t = m_transform; t != null; t = t.parent) yield return t.gameObject;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return Tree(includeInactive).SelectMany(g => g.Live(type)).FirstOrDefault();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Tree(includeInactive).SelectMany(g => g.Live(typeof(T))).Cast<T>().ToArray();
		}

		public Component GetComponentInParent(Type type)
		{
			return Ancestors().Where(g => g.activeInHierarchy).SelectMany(g => g.Live(type)).FirstOrDefault();
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public Collider collider { get { return GetComponent<Collider>(); } }

		public Camera camera { get { return GetComponent<Camera>(); } }

		// --- messages ---

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Deliver(new[] { this }, methodName, value, options);
		}

		void Deliver(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject g in targets)
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && !c.m_destroyed && EngineLoop.Invoke(mb, methodName, value)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// --- lookup ---

		public bool CompareTag(string tag) { return this.tag == tag; }

		static IEnumerable<GameObject> Roots()
		{
			return s_all.OfType<GameObject>().Where(g => !g.m_destroyed && g.m_transform.parent == null).ToList();
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject root in Roots())
			{
				IEnumerable<GameObject> starts = rooted ? new[] { root } : root.Tree(false);
				foreach (GameObject g in starts)
				{
					if (!g.activeInHierarchy || g.name != path[0]) continue;
					Transform t = path.Length == 1 ? g.m_transform : g.m_transform.Find(string.Join("/", path, 1, path.Length - 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return s_all.OfType<GameObject>().Where(g => !g.m_destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
		}

		internal override void DestroyNow()
		{
			if (m_destroyed || m_dying) return;
			m_dying = true;
			foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in m_components.ToArray().Reverse()) c.DestroyNow();
			m_transform.m_parent?.m_children.Remove(m_transform);
			base.DestroyNow();
		}
	}
}
