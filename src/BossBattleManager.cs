using UnityEngine;

/// <summary>
/// Placed on a boss battle's track piece: holds the two points the player is tethered between
/// while the battle runs.
/// </summary>
public class BossBattleManager : MonoBehaviour
{
    public GameObject m_tetherStart;
    public GameObject m_tetherEnd;

    public GameObject GetTetherStartPosition()
    {
        return m_tetherStart;
    }

    public GameObject GetTetherEndPosition()
    {
        return m_tetherEnd;
    }
}
