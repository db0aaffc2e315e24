using UnityEngine;

public class AnimationCurveData : MonoBehaviour
{
}
