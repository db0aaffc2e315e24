using UnityEngine;

public class RarityFrameColors : MonoBehaviour
{
}
