// Stand-in for the audio toolkit's AudioObject (one playing sound). Plays nothing; reports completion after its
// clip's length, or on the next frame when no length is known, then removes itself.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	public delegate void AudioEventDelegate(AudioObject audioObject);

	public AudioEventDelegate completelyPlayedDelegate;
	public float volume = 1f;

	internal AudioItem m_item;
	bool m_playing;
	float m_startTime;

	public string audioID { get { return m_item.Name; } }

	internal void StartPlaying(AudioItem item)
	{
		m_item = item;
		volume = item.Volume;
		m_playing = true;
		m_startTime = Time.realtimeSinceStartup;
	}

	public bool IsPlaying()
	{
		return m_playing;
	}

	public void Stop()
	{
		if (!m_playing)
		{
			return;
		}
		m_playing = false;
		Destroy(gameObject);
	}

	void Update()
	{
		if (!m_playing || m_item.Loop != AudioItem.LoopMode.DoNotLoop)
		{
			return;
		}
		float length = m_item.Clip != null ? m_item.Clip.length : 0f;
		if (Time.realtimeSinceStartup - m_startTime >= length)
		{
			m_playing = false;
			if (completelyPlayedDelegate != null)
			{
				completelyPlayedDelegate(this);
			}
			Destroy(gameObject);
		}
	}
}
