// Stand-in for Unity's Behaviour (a component that can be enabled and disabled).
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_onEnableSent;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_gameObject == null || !m_gameObject.m_wasActive || m_gameObject.m_cloning) return;
				if (value) EngineLoop.Activate(this);
				else EngineLoop.Deactivate(this);
			}
		}

		/// <summary>
		/// Public in Unity, internal in this stub.
		/// </summary>
		internal bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }

		internal override void ResetEngineState()
		{
			m_awoken = m_started = m_onEnableSent = false;
		}
	}
}
