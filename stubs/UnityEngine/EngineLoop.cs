// Stand-in for Unity's player loop: lifecycle messages, coroutines, invokes and deferred destruction, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal sealed class PendingInvoke
		{
			public string method;
			public float time;
		}

		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_delayedDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Object> s_pendingDestroys = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();
		internal static List<GameObject> s_loading;

		// Builds objects without lifecycle messages (a scene or prefab being read in); returns what was created.
		internal static List<GameObject> Build(Action build)
		{
			List<GameObject> outer = s_loading, created = new List<GameObject>();
			s_loading = created;
			try
			{
				build();
			}
			finally
			{
				s_loading = outer;
			}
			return created;
		}

		// --- lifecycle ---

		internal static void Activate(Behaviour b)
		{
			var mb = b as MonoBehaviour;
			if (!b.m_awoken)
			{
				b.m_awoken = true;
				if (mb == null) return;
				s_behaviours.Add(mb);
				Message(mb, "Awake");
				if (b.m_destroyed) return;
			}
			if (b.enabled && !b.m_onEnableSent && b.gameObject.activeInHierarchy)
			{
				b.m_onEnableSent = true;
				if (mb != null) Message(mb, "OnEnable");
			}
		}

		internal static void Deactivate(Behaviour b, bool destroying = false)
		{
			var mb = b as MonoBehaviour;
			if (b.m_onEnableSent)
			{
				b.m_onEnableSent = false;
				if (mb != null) Message(mb, "OnDisable");
			}
			if (mb == null) return;
			if (destroying || !b.gameObject.activeInHierarchy) mb.StopAllCoroutines();
			if (destroying)
			{
				mb.CancelInvoke();
				if (b.m_awoken) Message(mb, "OnDestroy");
				s_behaviours.Remove(mb);
			}
		}

		internal static void MarkDestroy(Object obj)
		{
			if (obj.m_pendingDestroy) return;
			obj.m_pendingDestroy = true;
			s_pendingDestroys.Add(obj);
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			s_delayedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		// --- reflection on script messages (private ones too, as Unity finds them) ---

		static MethodInfo[] Methods(Type type, string name)
		{
			if (!s_methods.TryGetValue((type, name), out var found))
			{
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= 1 && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
							list.Add(m);
				s_methods[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		// Calls a method by name; the one-argument form is chosen when a value is given and fits.
		internal static object Call(MonoBehaviour target, string name, object value, out bool found)
		{
			MethodInfo[] ms = Methods(target.GetType(), name);
			MethodInfo pick = null;
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { pick = m; break; }
				if (ps.Length == 0 && pick == null) pick = m;
			}
			// a number reaches a method taking another kind of number (a tween's float value, an int parameter)
			if ((pick == null || pick.GetParameters().Length == 0) && value != null && value.GetType().IsPrimitive && !(value is bool))
			{
				MethodInfo numeric = ms.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsPrimitive && m.GetParameters()[0].ParameterType != typeof(bool));
				if (numeric != null)
				{
					pick = numeric;
					value = Convert.ChangeType(value, numeric.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			found = pick != null;
			if (pick == null) return null;
			try
			{
				return pick.Invoke(target, pick.GetParameters().Length == 1 ? new[] { value } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// A message to a script (SendMessage, lifecycle): a method returning IEnumerator runs as a coroutine.
		internal static bool Invoke(MonoBehaviour target, string name, object value)
		{
			object r = Call(target, name, value, out bool found);
			// Any message whose method returns an IEnumerator runs as a coroutine here, lifecycle
			// messages included, whereas Unity rejects Awake, Update and LateUpdate as coroutines
			// and runs only some messages, such as Start, that way.
			if (r is IEnumerator routine && !target.m_destroyed) StartCoroutine(target, routine, null);
			return found;
		}

		static void Message(MonoBehaviour b, string name) { Invoke(b, name, null); }

		// --- coroutines ---

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var co = new Coroutine(owner, routine, methodName);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				co.m_done = true;
				return co;
			}
			owner.m_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_done) return;
			if (!more)
			{
				co.Stop();
				return;
			}
			object y = co.m_routine.Current;
			co.m_waitFor = y;
			co.m_resumeFrame = Time.frameCount + 1;
			if (y is WaitForSeconds w) co.m_resumeTime = Time.time + w.m_Seconds;
			else if (y is IEnumerator nested) co.m_waitFor = StartCoroutine(co.m_owner, nested, null);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object y = co.m_waitFor;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (y is WaitForSeconds) return Time.time >= co.m_resumeTime;
			if (y is Coroutine c) return c.m_done;
			if (y is WWW www) return www.isDone;
			if (y is AsyncOperation op) return op.isDone;
			return Time.frameCount >= co.m_resumeFrame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				foreach (Coroutine co in b.m_coroutines.ToArray())
					if (!co.m_done && !b.m_destroyed && Ready(co, endOfFrame)) Step(co);
		}

		// --- invokes ---

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			owner.m_invokes.Add(new PendingInvoke { method = method, time = Time.time + delay });
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				foreach (PendingInvoke inv in b.m_invokes.ToArray())
				{
					if (b.m_destroyed || !b.m_invokes.Contains(inv) || Time.time < inv.time) continue;
					b.m_invokes.Remove(inv);
					Invoke(b, inv.method, null);
				}
		}

		// --- the frame ---

		public static void Frame(float deltaTime)
		{
			WWW.WaitInFlight(deltaTime);
			Time.Advance(deltaTime);
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (!b.m_started && !b.m_destroyed && b.isActiveAndEnabled)
				{
					b.m_started = true;
					Message(b, "Start");
				}
			// Physics advances once per frame by the whole frame's time, and no FixedUpdate
			// message is sent, whereas Unity steps physics in fixed-timestep increments and calls
			// FixedUpdate on scripts at each step.
			Physics.StepBodies(Time.deltaTime);
			Physics.StepTriggers();
			Each("Update");
			RunInvokes();
			RunCoroutines(false);
			Each("LateUpdate");
			RunCoroutines(true);
			float now = Time.time;
			foreach (var d in s_delayedDestroys.Where(d => d.Value <= now).ToList())
			{
				s_delayedDestroys.Remove(d);
				MarkDestroy(d.Key);
			}
			while (s_pendingDestroys.Count > 0)
			{
				Object o = s_pendingDestroys[0];
				s_pendingDestroys.RemoveAt(0);
				o.DestroyNow();
			}
			Application.ProcessLoads();
			Input.EndFrame();
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (b.m_started && !b.m_destroyed && b.isActiveAndEnabled) Message(b, message);
		}

		internal static void Broadcast(string message, object value = null)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (!b.m_destroyed) Invoke(b, message, value);
		}

		// What the device does when the player leaves the app (paused) and comes back: OnApplicationPause to every script.
		public static void Pause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
		}

		public static void RunFrames(int n, float dt = 1f / 30f)
		{
			for (int i = 0; i < n; i++) Frame(dt);
		}

		// As on a device, the seconds pass on the wall clock too (the game times some waits with DateTime): frames
		// are not run ahead of it.
		public static void RunFor(float seconds, float dt = 1f / 30f)
		{
			var wall = System.Diagnostics.Stopwatch.StartNew();
			float start = Time.realtimeSinceStartup, end = start + seconds;
			while (Time.realtimeSinceStartup < end - 1e-4f)
			{
				Frame(dt);
				int ahead = (int)((Time.realtimeSinceStartup - start) * 1000f - wall.ElapsedMilliseconds);
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
			}
		}

		// Destroys everything and clears the engine's state (between tests, before a fresh start).
		public static void Reset()
		{
			foreach (GameObject g in Object.s_all.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) g.DestroyNow();
			foreach (Object o in Object.s_all.ToList()) o.DestroyNow();
			Object.s_all.Clear();
			s_behaviours.Clear();
			s_delayedDestroys.Clear();
			s_pendingDestroys.Clear();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			Resources.Reset();
			Physics.Reset();
			PlayerPrefs.Reset();
		}
	}
}
