// Stand-in for Unity's AudioLowPassFilter (a filter on an audio source): plain, it holds its settings.
namespace UnityEngine
{
	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
		public float lowpassResonanceQ = 1f;
	}
}
