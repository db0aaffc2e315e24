using UnityEngine;

/// <summary>
/// Marks where one layer of the level (gameplay, background, ...) starts: its first track piece
/// is placed at this object's position.
/// </summary>
public class LevelLayer : MonoBehaviour
{
    public Rules.PrefabGroupLayer m_prefabGroupLayer;
}
