// Stand-in for Unity's Light (holds its settings; lights nothing).
namespace UnityEngine
{
	public enum LightShadows { None, Hard }

	public class Light : Behaviour
	{
		public LightShadows shadows;
	}
}
