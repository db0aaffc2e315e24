// Stand-in for Unity's small engine enums (Space, SendMessageOptions).
namespace UnityEngine
{
	public enum Space { World, Self }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
