// Stand-in for Unity's Animator (keeps parameters and layer weights; no state machine asset runs: a view may give the resting state a tag, and a bool set true plays a clip of clipLength seconds).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal string m_Tag;

		public int nameHash => Animator.StringToHash(m_Name ?? "");
		public int tagHash => m_Tag == null ? 0 : Animator.StringToHash(m_Tag);
	}

	public class Animator : Behaviour
	{
		Dictionary<string, object> m_Params = new Dictionary<string, object>();
		Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
		Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

		public bool layersAffectMassCenter;
		public bool logWarnings = true;
		/// <summary>One base layer; more when a scene view sets them.</summary>
		public int layerCount = 1;
		/// <summary>The tag of the state the controller rests in (none unless a view names it); a clip started by a bool plays untagged for clipLength seconds.</summary>
		public string restingStateTag;
		public float clipLength;
		float m_ClipEnd = float.MinValue;

		/// <summary>Unity's name hash: the CRC-32 of the name.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		T Get<T>(string name) => m_Params.TryGetValue(name, out object v) && v is T t ? t : default(T);

		public void SetBool(string name, bool value)
		{
			m_Params[name] = value;
			if (value)
			{
				m_ClipEnd = Time.time + clipLength;
			}
		}
		public bool GetBool(string name) => Get<bool>(name);
		public void SetFloat(string name, float value) => m_Params[name] = value;
		public float GetFloat(string name) => Get<float>(name);
		public void SetInteger(string name, int value) => m_Params[name] = value;
		public int GetInteger(string name) => Get<int>(name);

		public void SetLayerWeight(int layer, float weight) => m_LayerWeights[layer] = weight;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => m_States.TryGetValue(layer, out AnimatorStateInfo s) ? s : new AnimatorStateInfo { m_Tag = Time.time < m_ClipEnd ? null : restingStateTag };
		/// <summary>No state machine runs: never in a transition.</summary>
		public bool IsInTransition(int layer) => false;

		internal override Object ShallowCopy()
		{
			var copy = (Animator)base.ShallowCopy();
			copy.m_Params = new Dictionary<string, object>(m_Params);
			copy.m_States = new Dictionary<int, AnimatorStateInfo>(m_States);
			copy.m_LayerWeights = new Dictionary<int, float>(m_LayerWeights);
			return copy;
		}
	}
}
