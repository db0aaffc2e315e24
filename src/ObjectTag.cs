using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives its object a rules tag, so rules searches can find every object with that tag.
/// </summary>
public class ObjectTag : MonoBehaviour
{
    public string m_tag = string.Empty;

    private static List<ObjectTag> s_activeTags = new List<ObjectTag>();

    public void OnEnable()
    {
        s_activeTags.Add(this);
    }

    public void OnDisable()
    {
        s_activeTags.Remove(this);
    }

    /// <summary>
    /// Every active object tagged with tag.
    /// </summary>
    public static List<ObjectTag> GetAllFromTag(string tag)
    {
        return s_activeTags.FindAll(delegate(ObjectTag objectTag) { return objectTag.m_tag == tag; });
    }
}
