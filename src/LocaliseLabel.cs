using UnityEngine;

public class LocaliseLabel : MonoBehaviour
{
}
