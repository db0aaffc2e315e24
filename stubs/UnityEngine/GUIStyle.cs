// Stand-in for Unity's immediate-mode GUIStyle: only held in fields (immediate-mode GUI draws nothing here).
namespace UnityEngine
{
	public class GUIStyle
	{
	}
}
