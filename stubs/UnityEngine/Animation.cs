// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip (states hold speed/time/length and run on the game clock; nothing is posed).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		float m_Time, m_Stamp;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public bool enabled;
		public float speed = 1f;
		public WrapMode wrapMode;
		public float length => clip != null ? clip.length : 0f;

		/// <summary>Time runs with the game clock while the state is enabled; a queued state starts later.</summary>
		public float time
		{
			get => enabled && Time.time > m_Stamp ? m_Time + (Time.time - m_Stamp) * speed : m_Time;
			set { m_Time = value; m_Stamp = Time.time; }
		}

		internal void Start(float delay) { enabled = true; m_Stamp = Time.time + delay; }
		internal void Halt() { m_Time = time; enabled = false; }

		/// <summary>Once/Clamp states end when their time leaves the clip (either way, for reversed play).</summary>
		internal bool Running
		{
			get
			{
				if (!enabled) return false;
				if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return true;
				float t = time;
				return speed >= 0f ? t < length : t > 0f;
			}
		}
		internal float Remaining => !Running ? 0f : speed == 0f ? float.PositiveInfinity : (speed > 0f ? length - time : time) / System.Math.Abs(speed);
	}

	public class Animation : Behaviour, IEnumerable
	{
		Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

		public AnimationClip clip;
		WrapMode m_WrapMode;

		public WrapMode wrapMode
		{
			get => m_WrapMode;
			set { m_WrapMode = value; foreach (AnimationState s in m_States.Values) s.wrapMode = value; }
		}

		/// <summary>A name with no clip gets a blank zero-length clip (the missing art).</summary>
		public AnimationState this[string name]
		{
			get
			{
				if (!m_States.TryGetValue(name, out AnimationState s))
					AddClip(clip != null && clip.name == name ? clip : new AnimationClip { name = name }, name);
				return m_States[name];
			}
		}

		public void AddClip(AnimationClip c, string newName)
		{
			m_States[newName] = new AnimationState { clip = c, name = newName, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : m_WrapMode };
		}

		public bool isPlaying => m_States.Values.Any(s => s.Running);

		public bool Play() => clip != null && Play(clip.name);
		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			foreach (AnimationState s in m_States.Values) if (s != target) s.Halt();
			if (target.speed >= 0f ? target.time >= target.length : target.time <= 0f) target.time = target.speed < 0f ? target.length : 0f;
			target.Start(0f);
			return true;
		}

		/// <summary>Starts the state when everything playing now has finished.</summary>
		public AnimationState PlayQueued(string animation)
		{
			float wait = m_States.Values.Select(s => s.Remaining).DefaultIfEmpty(0f).Max();
			AnimationState q = this[animation];
			q.time = 0f;
			q.Start(float.IsInfinity(wait) ? 0f : wait);
			return q;
		}

		public void Stop() { foreach (AnimationState s in m_States.Values) { s.Halt(); s.time = 0f; } }

		public IEnumerator GetEnumerator() => m_States.Values.ToList().GetEnumerator();

		internal override Object ShallowCopy()
		{
			var copy = (Animation)base.ShallowCopy();
			copy.m_States = new Dictionary<string, AnimationState>();
			foreach (AnimationState s in m_States.Values) copy.AddClip(s.clip, s.name);
			return copy;
		}
	}
}
