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

		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }

		public void StopCoroutine(string methodName) { m_coroutines.FindAll(c => c.m_methodName == methodName).ForEach(c => c.Stop()); }

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
			m_coroutines.Clear();
		}

		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time); }

		public void CancelInvoke() { m_invokes.Clear(); }

		public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.method == methodName); }
	}
}
