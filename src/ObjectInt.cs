using UnityEngine;

public class ObjectInt : MonoBehaviour
{
}
