using UnityEngine;

/// <summary>
/// The HUD object that world-space bars (health, block) are put under; Instance is null while no
/// such object is in the scene, and bars then turn themselves off.
/// </summary>
public class HealthBarManager : MonoBehaviour
{
    private static HealthBarManager s_instance = null;

    public static HealthBarManager Instance
    {
        get { return s_instance; }
    }

    public void Awake()
    {
        s_instance = this;
    }

    public void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
