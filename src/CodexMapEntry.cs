using UnityEngine;

public class CodexMapEntry : MonoBehaviour
{
}
