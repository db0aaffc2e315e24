/*
 * Ties a platform object to rules-driven behaviour. Start finds the scene node in its root
 * hierarchy and, when m_platformType names a rules object, gives the object a GameRulesHandle
 * carrying that object's statuses and adds it to the static dynamicPlatforms list. Landing,
 * platform changes and resets then reach the rules handle as named events, and ResetPlatforms
 * resets every listed platform.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformCollider : MonoBehaviour
{
  /// <summary>
  /// Shared across all platforms; entries are added only in Start, and only for platforms with a
  /// rules definition.
  /// </summary>
  public static List<PlatformCollider> dynamicPlatforms = new List<PlatformCollider>();

  CommonSceneNode m_sceneNode = null;
  RulesHandle m_rulesHandle = null;
  /// <summary>
  /// Unity calls OnEnable before Start, so this flag stops the first enable from sending a reset.
  /// </summary>
  bool started = false;
  public string m_platformType = string.Empty;

  public void Start()
  {
    // The search starts at the root, so the scene node is found even when the platform is nested
    // deep inside it.
    m_sceneNode = transform.root.GetComponentInChildren<CommonSceneNode>();
    if (!string.IsNullOrEmpty(m_platformType))
    {
      Rules.Object def = Rules.RulesManager.Instance().GetByName<Rules.Object>(m_platformType, true);
      if (def != null)
      {
        m_rulesHandle = gameObject.GetComponent<GameRulesHandle>();
        if (m_rulesHandle == null)
        {
          m_rulesHandle = gameObject.AddComponent<GameRulesHandle>();
        }
        for (int i = 0; i < def.statusList.Count; i++)
        {
          Rules.Status s = def.statusList[i];
          m_rulesHandle.RulesMixin.AddStatus(s, gameObject, gameObject, -1);
        }
        dynamicPlatforms.Add(this);
        AnimationController animOnReset = GetComponent<AnimationController>();
        if (animOnReset != null)
        { // the animationController that is reset last will have its enable value true when reset is called, The enable value using AF can't be.
          animOnReset.enabled = true;
        }
      }
    }
    started = true;
  }

  public void OnEnable()
  {
    if (started)
    { // Called when an eventNode sets the platform back to active, we need to reset the platform 
      // Runs only when the object is enabled again after Start.
      DynamicPlatformReset();
    }
  }

  public void OnCharacterLand(GameObject other)
  {
    if (m_sceneNode != null && other != null)
    {
      // The scene node is told only when other is non-null, but the rules event below fires either
      // way.
      m_sceneNode.OnCharacterLand(this, other);
    }
    if (m_rulesHandle != null)
    {
      m_rulesHandle.RulesMixin.OnEvent("platform_on_land", gameObject, other, null);
    }
  }

  public void OnChangedPlatform(GameObject other)
  {
    if (m_rulesHandle != null)
    {
      m_rulesHandle.RulesMixin.OnEvent("platform_on_change", gameObject, other, null);
    }
  }

  public void DynamicPlatformReset()
  {
    if (m_rulesHandle != null)
    {
      m_rulesHandle.RulesMixin.OnEvent("reset", gameObject, gameObject, null);
    }
  }

  public static void ResetPlatforms()
  {
    for (int i = 0; i < dynamicPlatforms.Count; i++)
    {
      dynamicPlatforms[i].DynamicPlatformReset();
    }
  }
}
