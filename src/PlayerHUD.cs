/*
 * Indexes every object under the HUD by name when Start runs, so other code can fetch, show or
 * hide HUD parts by name. It also records when the level completes or is quit. IsReady turns true
 * only after the index is built; lookups before that find nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerHUD : MonoBehaviour
{
    private Dictionary<string, GameObject> m_elements = new Dictionary<string,GameObject>();
    private MovementController m_playerMovementController;

    //Since this object will alway be enabled, cache whether or not its fully loaded and ready to go
    public bool IsReady;

    public UILabel m_fpsLabel;

    /// <summary>
    /// Starts true and is cleared by either the level-complete or the level-quit callback; nothing
    /// here sets it back.
    /// </summary>
    private bool m_levelInProgress = true;

    public void Start()
    {
        m_playerMovementController = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();
        Singleton<LevelManager>.Instance.GetCallbacks<CommonLevelManagerCallbacks>().OnLevelComplete += levelEvent_OnLevelComplete;
        Singleton<LevelManager>.Instance.GetCallbacks<CommonLevelManagerCallbacks>().OnLevelQuit += levelEvent_OnLevelQuit;
        // Every object under the HUD is an element, by its name; the first of a name wins.
        foreach (Transform child in GetComponentsInChildren<Transform>(true))
        {
            if (!m_elements.ContainsKey(child.name))
            {
                m_elements.Add(child.name, child.gameObject);
            }
        }
        IsReady = true;
    }

    private void levelEvent_OnLevelComplete(Hashtable data)
    {
        m_levelInProgress = false;
    }

    private void levelEvent_OnLevelQuit(Hashtable data)
    {
        m_levelInProgress = false;
    }


    public void Update()
    {

    }

    /// <summary>
    /// An unknown name returns null, and HideElement and ShowElement ignore unknown names.
    /// </summary>
    public GameObject GetElement(string element)
    {
        if (m_elements.ContainsKey(element))
        {
            return m_elements[element];
        }
        return null;
    }

    public void HideElement(string element)
    {
        if (m_elements.ContainsKey(element))
        {
            m_elements[element].SetActive(false);
        }
    }

    public void ShowElement(string element)
    {
        if (m_elements.ContainsKey(element))
        {
            m_elements[element].SetActive(true);
        }
    }
}
