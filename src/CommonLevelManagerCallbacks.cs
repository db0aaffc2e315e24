using System.Collections;
using UnityEngine;
using Rules;
using Utilities;

/// <summary>
/// The game's side of LevelManager: what happens when a level is entered and left, how players
/// are spawned and set up, and the level start, complete and quit events.
/// </summary>
public class CommonLevelManagerCallbacks
{
    public delegate void LevelEventHandler(Hashtable data);

    // Raised with a data table; each starts with an empty handler so it can always be raised.
    public LevelEventHandler OnLevelStart = delegate { };
    public LevelEventHandler OnLevelComplete = delegate { };
    public LevelEventHandler OnLevelQuit = delegate { };

    public virtual void OnEnterGameScene()
    {
    }

    public virtual void OnLeaveGameScene()
    {
    }

    public virtual void SetupCollectables()
    {
    }

    /// <summary>
    /// Creates the player object named after its spawn ("host", ...) from the object definition
    /// the session holds for it, at the spawn node tagged with the player's name, or else at the
    /// gameplay layer's start.
    /// </summary>
    public virtual GameObject SpawnPlayer(PlayerSpawn spawn)
    {
        LevelManager levelManager = LevelManager.Instance;
        string objectName = Singleton<GameManager>.Instance.SessionData.characterData[spawn.player] as string;
        Rules.Object definition = RulesManager.Instance().GetByName<Rules.Object>(objectName, true);

        Vector3 position = levelManager.GetLevelLayerStartingPosition(PrefabGroupLayer.GAMEPLAY);
        Quaternion rotation = Quaternion.identity;
        SpawnNode spawnNode = levelManager.GetSceneSpawnNodeWithTag(spawn.player);
        if (spawnNode != null)
        {
            position = spawnNode.transform.position;
            rotation = spawnNode.transform.rotation;
        }

        return WorldObjectHelpers.SpawnObject(null, spawn.player, definition, position, rotation);
    }

    public virtual void SetupPlayer(PlayerSpawn spawn, GameObject entity)
    {
    }

    public virtual void SetupMainPlayer(PlayerSpawn spawn, GameObject entity)
    {
    }

    public virtual void SetupNonUserPlayer(PlayerSpawn spawn, GameObject entity)
    {
    }

    /// <summary>
    /// An event node was registered on a lane: it is put on the spline at its percentage.
    /// </summary>
    public virtual void RegisterEventNodeCallback(CommonSceneNode.LaneData.EventNodeData eventNodeData, Spline spline)
    {
        if (spline != null && spline.m_controlPoints.Length >= 2)
        {
            eventNodeData.eventNode.transform.position = iTween.PointOnPath(spline.m_controlPoints, eventNodeData.splinePercentage * 0.01f);
        }
    }

    public virtual void levelEvent_OnLevelComplete(Hashtable data)
    {
    }

    public virtual void levelEvent_OnLevelQuit(Hashtable data)
    {
    }
}
