/*
 * Gives a player a codex entry the first time they touch this trigger. Start hides the marker if
 * the entry is already unlocked; otherwise it turns off the pickup effect and leaves the idle
 * effect showing. When a player's collider enters, UnlockCodex unlocks the entry and shows a
 * localized kicker. It also plays the pickup effect and sound, deactivates the marker after half a
 * second and records the name in the current gameplay scene node's collectables.
 */
using TalviNia;
using Rules;
using Audio;
using Utilities;
using UnityEngine;
using System.Collections;

public class CodexMarker : MonoBehaviour
{
    public string CodexName = string.Empty;
    public GameObject activeVFX;
    public GameObject pickUpVFX;
    private string pickUpSFXTrigger = "TreasureChest";

    Color kickerColor = Color.white;

    bool _triggered = false;

    void Start()
    {
        int levelNodeId = GameManager.Instance.SessionData.currentNode != null ? GameManager.Instance.SessionData.currentNode.id : 0;
		LevelResultsStats levelResults = IPlayerData.LevelResults[levelNodeId];
        if (Singleton<OnboardingManager>.Instance.IsCodexUnlocked(CodexName))
        {
            gameObject.SetActive(false);
        }
        else
        {
            // The pickup effect stays off until the pickup coroutine turns it on.
            pickUpVFX.SetActive(false);
        }
    }

    public void OnTriggerEnter(UnityEngine.Collider other)
    {
        // check whether a player entered
        if (!_triggered && LevelManager.Exists)
        {
            for (int i = 0; i < LevelManager.Instance.Players.Count; i++)
            {
                // Matches only the player's own transform, so a collider on a child object of a
                // player does not count.
                if (other.transform == LevelManager.Instance.Players[i].transform)
                {
                    UnlockCodex();
                    _triggered = true;
                }
            }
        }
    }

    private void UnlockCodex()
    {
        Singleton<OnboardingManager>.Instance.UnlockCodex(CodexName);

        // kicker
        Vector3 screenSpace = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);

        // kicker: display codex unlocked
        var tmpString = LocManager.Instance.GetLocString("codexUnlocked_id");
        TextKickerGroup.Instance.AddKicker(screenSpace, 1.14f, tmpString, kickerColor, null);

        // play sound and show pickup vfx
        StartCoroutine(PickupVFXAndDisable(0.5f));

		// Add active collectable.
		if (LevelManager.Exists && LevelManager.Instance.m_currentSceneNode.ContainsKey(PrefabGroupLayer.GAMEPLAY))
        {
			CommonSceneNode node = LevelManager.Instance.m_currentSceneNode[ PrefabGroupLayer.GAMEPLAY ];
			// Names already recorded are skipped, so each codex name is added to this node once.
			if (!node.collectables.ContainsKey(CodexName))
			{
				node.collectables.Add(CodexName, true);
			}
		}
    }
    
    private IEnumerator PickupVFXAndDisable(float waitTime)
    {
        activeVFX.SetActive(false);
        pickUpVFX.SetActive(true);
        SFXTrigger sfxTrigger = RulesManager.Instance().GetByName<SFXTrigger>(pickUpSFXTrigger, true);
        if (sfxTrigger != null)
        {
            Singleton<AudioManager>.Instance.QueueSFX(sfxTrigger, Singleton<LevelManager>.Instance.MainPlayer.transform, null, sfxTrigger.sfxAlterList);
        }
        yield return new WaitForSeconds(waitTime);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Editor aid that draws a translucent magenta sphere with a blue wire outline, radius 1, at
    /// the marker.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 1, 0.75F);
        Gizmos.DrawSphere(transform.position, 1.0f);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, 1.0f);
    }
}
