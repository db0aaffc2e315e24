using UnityEngine;

/// <summary>
/// The big HUD health bar of a boss: shown while its target lives, filled by the target's health.
/// </summary>
public class MegaBossHealthBar : MonoBehaviour
{
    public UISlider healthSlider;
    public GameObject barRoot;

    private CombatData m_targetCombatData = null;

    public void SetBossHealthBarTarget(GameObject target)
    {
        m_targetCombatData = target != null ? target.GetComponent<CombatData>() : null;
        Refresh();
    }

    public void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        bool visible = m_targetCombatData != null && m_targetCombatData.IsAlive;
        GameObject root = barRoot != null ? barRoot : healthSlider.gameObject;
        if (root.activeSelf != visible)
        {
            root.SetActive(visible);
        }
        if (visible)
        {
            healthSlider.sliderValue = Mathf.Clamp01(m_targetCombatData.CurrentHealthPercent * 0.01f);
        }
    }
}
