using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part of a track piece that a mega boss smashes. Each part is listed under its scene node's
/// object, so a smashed part comes back when the pooled node is placed again.
/// </summary>
public class MegaBossDestructible : MonoBehaviour
{
    /// <summary>
    /// The destructible parts of each scene node, keyed by the node's GameObject.
    /// </summary>
    public static Dictionary<GameObject, List<GameObject>> nodeLookup = new Dictionary<GameObject, List<GameObject>>();

    private GameObject m_nodeObject = null;

    public void Awake()
    {
        CommonSceneNode node = GetComponentInParent<CommonSceneNode>();
        if (node == null)
        {
            return;
        }

        m_nodeObject = node.gameObject;
        if (!nodeLookup.ContainsKey(m_nodeObject))
        {
            nodeLookup.Add(m_nodeObject, new List<GameObject>());
        }
        nodeLookup[m_nodeObject].Add(gameObject);
    }

    public void OnDestroy()
    {
        if (m_nodeObject != null && nodeLookup.ContainsKey(m_nodeObject))
        {
            nodeLookup[m_nodeObject].Remove(gameObject);
        }
    }

    /// <summary>
    /// Smashes (deactivates) every standing part whose x lies within distance of the source's.
    /// </summary>
    public static void DestroyWithinHorizDistance(GameObject source, float distance)
    {
        float x = source.transform.position.x;
        foreach (List<GameObject> parts in nodeLookup.Values)
        {
            for (int i = 0; i < parts.Count; ++i)
            {
                if (parts[i] != null && parts[i].activeSelf && Mathf.Abs(parts[i].transform.position.x - x) <= distance)
                {
                    parts[i].SetActive(false);
                }
            }
        }
    }
}
