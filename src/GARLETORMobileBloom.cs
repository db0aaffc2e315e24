using UnityEngine;

/// <summary>
/// The mobile bloom image effect on the main camera; the graphics options turn the component on
/// and off.
/// </summary>
public class GARLETORMobileBloom : MonoBehaviour
{
}
