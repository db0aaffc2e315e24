// Stand-in for NGUI's UIDragObject (drags its target with the touch; nothing drags here).
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
}
