// Stand-in for NGUI's UIFont (holder of a bitmap or dynamic font).
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public Font dynamicFont { get; set; }
	public int size { get; set; } = 16;
	public FontStyle dynamicFontStyle { get; set; }
}
