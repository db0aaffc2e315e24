using UnityEngine;

/// <summary>
/// The mobile bloom image effect on the main camera. Its look is set by the fields below; the
/// graphics options turn the component on and off.
/// </summary>
public class GARLETORMobileBloom : MonoBehaviour
{
	public float intensity = 0.5f;
	public float threshold = 0.8f;
	public float blurSize = 1.0f;
}
