// Stand-in for Unity's MonoBehaviour (scripts: coroutines and delayed invokes run by EngineLoop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		internal readonly List<EngineLoop.PendingInvoke> m_invokes = new List<EngineLoop.PendingInvoke>();

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = EngineLoop.Call(this, methodName, value, out bool found) as IEnumerator;
			if (routine == null)
			{
				if (!found) Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { m_coroutines.FindAll(c => c.m_routine == routine).ForEach(c => c.Stop()); }

		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }

		public void StopCoroutine(string methodName) { m_coroutines.FindAll(c => c.m_methodName == methodName).ForEach(c => c.Stop()); }

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
			m_coroutines.Clear();
		}

		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }

		public void CancelInvoke() { m_invokes.Clear(); }

		public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.method == methodName); }

		public bool IsInvoking() { return m_invokes.Count > 0; }

		public bool IsInvoking(string methodName) { return m_invokes.Exists(i => i.method == methodName); }
	}
}
