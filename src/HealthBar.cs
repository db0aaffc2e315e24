/*
 * Start makes one bar widget from a Resources prefab under the HealthBarManager's object, hands it
 * to the CombatData and picks a bone to follow. Each Update then shows or hides the widget and
 * moves it above that bone in UI space. When the manager, prefab or CombatData is missing, Start
 * turns the component off, so Update, which reads them without checks, never runs. OnDestroy
 * removes the widget along with the character.
 */
using UnityEngine;

/// <summary>
/// A small health bar over a character's head, under the HealthBarManager: it shows the health
/// left while the character lives and is not hidden (BlockBar hides it while blocking).
/// </summary>
public class HealthBar : MonoBehaviour
{
    public Vector3 positionOffset = new Vector3(-1.1f, 1.5f, 0);
    public bool isHidden = false;

    protected GameObject healthBarWidget;
    private UISlider healthBarSlider;
    private GameObject headBone;
    private CombatData combatData;

    /// <summary>
    /// The bar prefab under Resources.
    /// </summary>
    protected virtual string PrefabPath
    {
        get { return "Prefabs/HealthBarSmall"; }
    }

    public void Start()
    {
        // Loading only when a manager exists leaves prefab null otherwise, so the single check
        // below covers both cases.
        GameObject prefab = HealthBarManager.Instance != null ? (GameObject)Resources.Load(PrefabPath) : null;
        combatData = GetComponent<CombatData>();
        if (prefab == null || combatData == null)
        {
            enabled = false;
            return;
        }

        healthBarWidget = Instantiate(prefab) as GameObject;
        healthBarSlider = healthBarWidget.GetComponent<UISlider>();
        healthBarWidget.transform.parent = HealthBarManager.Instance.transform;
        // Reparenting keeps the world scale, so the prefab's own scale is applied again as the
        // local scale.
        healthBarWidget.transform.localScale = prefab.transform.localScale;
        combatData.healthBar = healthBarWidget;

        CharacterManager characterManager = GetComponent<CharacterManager>();
        if (characterManager != null)
        {
            headBone = characterManager.FindBoneGameObject("Head_joint");
            if (headBone == null)
            {
                headBone = characterManager.FindBoneGameObject("CenterRoot_joint");
            }
        }
        // The search falls back from head to centre root to this object, so headBone is never null
        // in Update.
        if (headBone == null)
        {
            headBone = gameObject;
        }
    }

    public void Update()
    {
        bool visible = !isHidden && combatData.IsAlive;
        if (healthBarWidget.activeSelf != visible)
        {
            healthBarWidget.SetActive(visible);
        }
        if (!visible)
        {
            return;
        }

        if (healthBarSlider != null)
        {
            // The percent is scaled to the slider's 0..1 range. For example, 45 gives 0.45, and
            // out-of-range values are clamped.
            healthBarSlider.sliderValue = Mathf.Clamp01(combatData.CurrentHealthPercent * 0.01f);
        }
        healthBarWidget.transform.position = Utilities.WorldObjectHelpers.ConvertWorldPosToUIPos(headBone.transform.position + positionOffset);
        // Depth is zeroed after the screen mapping to keep the widget in the UI plane.
        healthBarWidget.transform.localPosition = new Vector3(healthBarWidget.transform.localPosition.x, healthBarWidget.transform.localPosition.y, 0);
    }

    public void OnDestroy()
    {
        if (healthBarWidget != null)
        {
            Destroy(healthBarWidget);
        }
    }
}
