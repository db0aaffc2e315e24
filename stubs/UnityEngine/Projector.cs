// Stand-in for Unity's Projector (a component that projects nothing; only found and switched on or off).
namespace UnityEngine
{
	public class Projector : Behaviour
	{
	}
}
