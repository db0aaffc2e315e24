using UnityEngine;

public class GenericButtonCallback : MonoBehaviour
{
}
