using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Rules;

namespace Audio
{
	/// <summary>
	/// A running sound alter: changes the sound objects it targets while it runs, by the kind its
	/// definition's type names ("Volume" scales the volume by "value", "Fade" eases the volume to
	/// "value" times the original over "time" seconds, "LowPass" turns on the low-pass filter), and
	/// gives each target back its own settings when it is removed or the alter stops.
	/// </summary>
	public class SoundAlterInstance
	{
		/// <summary>
		/// The alter types the rules data may name, and how to build an instance of each.
		/// </summary>
		public static class SoundAlterTypes
		{
			public const string VOLUME = "Volume";
			public const string FADE = "Fade";
			public const string LOW_PASS = "LowPass";

			public static List<string> GetTypeNameList()
			{
				return new List<string> { VOLUME, FADE, LOW_PASS };
			}

			/// <summary>
			/// Every type is played by this class, which reads the type from its definition.
			/// </summary>
			public static ConstructorInfo GetConstructor(string type)
			{
				return typeof(SoundAlterInstance).GetConstructor(Type.EmptyTypes);
			}
		}

		private SoundAlter m_definition;
		private Dictionary<AudioObject, float> m_originalVolumes = new Dictionary<AudioObject, float>();
		private float m_time = 0.0f;
		private bool m_running = false;

		public SoundAlter Definition
		{
			get { return m_definition; }
		}

		public SoundAlterInstance()
		{
		}

		public void ReuseInstance(SoundAlter definition)
		{
			m_definition = definition;
		}

		/// <summary>
		/// Gives every target back its settings and forgets them.
		/// </summary>
		public void ResetInstance()
		{
			foreach (AudioObject target in new List<AudioObject>(m_originalVolumes.Keys))
			{
				RemoveTarget(target);
			}
			m_time = 0.0f;
			m_running = false;
		}

		public void Start()
		{
			m_time = 0.0f;
			m_running = true;
			foreach (AudioObject target in m_originalVolumes.Keys)
			{
				Apply(target);
			}
		}

		public void Stop()
		{
			m_running = false;
			foreach (AudioObject target in m_originalVolumes.Keys)
			{
				Restore(target);
			}
		}

		public void AddTarget(AudioObject target)
		{
			if (target == null || m_originalVolumes.ContainsKey(target))
			{
				return;
			}
			m_originalVolumes.Add(target, target.volume);
			if (m_running)
			{
				Apply(target);
			}
		}

		public void RemoveTarget(AudioObject target)
		{
			if (target == null || !m_originalVolumes.ContainsKey(target))
			{
				return;
			}
			Restore(target);
			m_originalVolumes.Remove(target);
		}

		public void Update()
		{
			if (!m_running)
			{
				return;
			}
			m_time += Time.deltaTime;
			foreach (AudioObject target in m_originalVolumes.Keys)
			{
				Apply(target);
			}
		}

		private float GetValue(string key, float defaultValue)
		{
			float value;
			string text = m_definition.data.GetMaybe(key, null);
			if (text == null || !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return defaultValue;
			}
			return value;
		}

		private void Apply(AudioObject target)
		{
			float original = m_originalVolumes[target];
			switch (m_definition.type)
			{
				case SoundAlterTypes.VOLUME:
					target.volume = original * GetValue("value", 1.0f);
					break;
				case SoundAlterTypes.FADE:
					float duration = GetValue("time", 0.0f);
					float progress = duration > 0.0f ? Mathf.Clamp01(m_time / duration) : 1.0f;
					target.volume = original * Mathf.Lerp(1.0f, GetValue("value", 0.0f), progress);
					break;
				case SoundAlterTypes.LOW_PASS:
					AudioLowPassFilter lowPass = target.GetComponent<AudioLowPassFilter>();
					if (lowPass != null)
					{
						lowPass.enabled = true;
					}
					break;
			}
		}

		private void Restore(AudioObject target)
		{
			target.volume = m_originalVolumes[target];
			if (m_definition != null && m_definition.type == SoundAlterTypes.LOW_PASS)
			{
				AudioLowPassFilter lowPass = target.GetComponent<AudioLowPassFilter>();
				if (lowPass != null)
				{
					lowPass.enabled = false;
				}
			}
		}
	}
}
