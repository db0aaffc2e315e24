// Stand-in for Unity's ParticleSystem (records play state and runs its duration on the game clock; emits nothing).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		float m_Start;
		bool m_Playing;

		/// <summary>A blank placeholder system: one zero-length run unless a scene view sets more.</summary>
		public float duration = 0f;
		public bool loop;
		public bool enableEmission = true;

		public bool isPlaying => m_Playing && (loop || Time.time - m_Start < duration);

		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			if (!isPlaying) m_Start = Time.time;
			m_Playing = true;
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Play(false);
		}
		public void Stop() => Stop(true);
		public void Stop(bool withChildren)
		{
			m_Playing = false;
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Stop(false);
		}
		/// <summary>No particles exist to clear.</summary>
		public void Clear() { }
		public bool IsAlive() => isPlaying;

		ParticleSystem[] Children() => gameObject.GetComponentsInChildren<ParticleSystem>(true);
	}
}
