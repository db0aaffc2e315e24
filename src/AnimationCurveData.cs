using UnityEngine;

/// <summary>
/// The curves a popup's open and close transition follows, and how long it lasts. A curve left
/// unset keeps that part of the transform as it is.
/// </summary>
public class AnimationCurveData : MonoBehaviour
{
	public float totalTime = 0.25f;
	public AnimationCurve animCurveScaleX;
	public AnimationCurve animCurveScaleY;
	public AnimationCurve animCurvePosX;
	public AnimationCurve animCurvePosY;
}
