using UnityEngine;

/// <summary>
/// Marks a touch panel of the gameplay HUD; subclasses carry the tuning of one kind of panel, so
/// the input handler can tell which panel a gesture picked.
/// </summary>
public class EasyTouchPanelTuner : MonoBehaviour
{
}
