// Stand-in for Unity's AudioLowPassFilter (a filter on an audio source): plain.
namespace UnityEngine
{
	public class AudioLowPassFilter : Behaviour
	{
	}
}
