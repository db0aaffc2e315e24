using UnityEngine;

/// <summary>
/// An integer kept on a GameObject, such as the rules id of the item a list entry stands for.
/// </summary>
public class ObjectInt : MonoBehaviour
{
	public int integer;
}
