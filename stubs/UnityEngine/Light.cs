// Stand-in for Unity's Light (holds its settings; lights nothing).
namespace UnityEngine
{
	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightShadows shadows;
		public Color color = Color.white;
		public float intensity = 1f;
	}
}
