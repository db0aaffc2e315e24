using UnityEngine;

/// <summary>
/// A spawn point placed in the level scene, found by LevelManager by its tag, e.g. a player's
/// start position.
/// </summary>
public class SpawnNode : MonoBehaviour
{
    public string m_spawnTag = string.Empty;
}
