// Stand-in for Unity's AudioClip (a sound placeholder with its length; nothing is played).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}
}
