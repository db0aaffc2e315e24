/*
 * Builds and streams a level from a scene definition. Initialize loads the definition and fills a
 * per-layer queue of scene node descriptions. It pre-creates one pooled instance per asset,
 * activates the preload nodes and spawns players through the callbacks object. ActivateNextNode
 * takes a pooled node for a layer, turns and moves it so its first control point meets the
 * previous node's last one, and registers its event nodes; DeactivateNode returns the oldest
 * active node to the pool. Event nodes live in one list ordered by distance along the gameplay
 * layer, which the distance queries walk in order, so Initialize must run before the other
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class LevelManager : Singleton<LevelManager>
{
  /// <summary>
  /// Used only as the starting capacity of m_eventNodeByDistance; the list still grows past it if
  /// more event nodes are registered.
  /// </summary>
  private const int MAX_EVENT_NODES_PER_LEVEL = 500;

  // Callbacks
  private CommonLevelManagerCallbacks m_callbacks = null;

  // Main player character
  private GameObject m_mainPlayer = null;

  // Scene Def
  [HideInInspector]
  public Rules.Scene m_sceneDef = null;
  private CameraController m_cameraController = null;
  /// <summary>
  /// Filled once in Initialize and searched by GetSceneSpawnNodeWithTag, so spawn nodes created
  /// later are not seen.
  /// </summary>
  private SpawnNode[] m_sceneSpawnNodes = null;

  /// <summary>
  /// Per-layer queue of descriptions still to be placed, produced by ExecuteLayer; ActivateNextNode
  /// consumes it from the front.
  /// </summary>
  private Dictionary<Rules.PrefabGroupLayer, List<Rules.SceneNodeDescription>> m_sceneNodeTable = new Dictionary<Rules.PrefabGroupLayer, List<Rules.SceneNodeDescription>>();
  /// <summary>
  /// Newest activated node per layer, the tail of that layer's m_prev/m_next chain;
  /// GetFirstActiveSceneNode walks back from it.
  /// </summary>
  public Dictionary<Rules.PrefabGroupLayer, CommonSceneNode> m_currentSceneNode = new Dictionary<Rules.PrefabGroupLayer, CommonSceneNode>();
  /// <summary>
  /// Running counter copied into each activated node's m_index, shared by all layers.
  /// </summary>
  private int m_levelPrefabIndex = 0;
  /// <summary>
  /// Start position per layer, used when a layer has no previous node to attach to.
  /// </summary>
  private Dictionary<Rules.PrefabGroupLayer, LevelLayer> m_layerPositions = new Dictionary<Rules.PrefabGroupLayer, LevelLayer>();
  private GameObject m_skybox = null;
  /// <summary>
  /// Last prefab group placed on each layer; a change of group raises m_level.
  /// </summary>
  private Dictionary<Rules.PrefabGroupLayer, Rules.PrefabGroup> m_currentActivePrefabGroups = new Dictionary<Rules.PrefabGroupLayer, Rules.PrefabGroup>();
  [HideInInspector]
  public List<Spline> m_activeSplines = new List<Spline>();
  public bool IsChaseLevel = false;
  public bool IsTutorialLevel = false;

  /// <summary>
  /// Kept as a float so half steps add up: 1.0 plus 0.5 gives 1.5, CurrentLevel still reads 1, and
  /// after one more step it reads 2.
  /// </summary>
  private float m_level = 1.0f;
  private float m_levelIncrease = 0.5f;

  /// <summary>
  /// True while Initialize runs, so RegisterEventNodes skips its per-node sort and one full sort
  /// runs at the end instead; the early returns in Initialize leave it true.
  /// </summary>
  public bool SettingUpLevel = true;
  /// <summary>
  /// Sum of the first lane spline length of every gameplay node registered so far; it is the base
  /// distance for the next node's event nodes.
  /// </summary>
  private float m_accumulatedSplineDistance = 0.0f;

  /// <summary>
  /// Kept in ascending order of dist, which the early exits in the distance queries depend on.
  /// </summary>
  private List<EventNode> m_eventNodeByDistance = new List<EventNode>(MAX_EVENT_NODES_PER_LEVEL);
  private int m_incrementingEventNodeID = 0;

  // Containers for active nodes
  private Dictionary<Rules.PrefabGroupLayer, List<CommonSceneNode>> m_activeSceneNodes = new Dictionary<Rules.PrefabGroupLayer, List<CommonSceneNode>>();
  /// <summary>
  /// Every instance ever created, keyed by prefab name, whether in use or not; m_occupied on each
  /// node marks the ones in use.
  /// </summary>
  private Dictionary<string, List<CommonSceneNode>> m_levelNodePool = new Dictionary<string, List<CommonSceneNode>>();
  private List<GameObject> m_players = new List<GameObject>();

  // A container for WorldObjects
  // Used as a container for collectables and pickups
  private GameObject m_worldObjects = null;
  /// <summary>
  /// Created lazily on first read, and created again if the old object has been destroyed, since
  /// Unity's null check then reports it as null.
  /// </summary>
  public GameObject WorldObjects
  {
    get 
    {
      if (m_worldObjects == null)
      {
        m_worldObjects = new GameObject();
        m_worldObjects.name = "WorldObjects";
      }
      return m_worldObjects; 
    }
  }

  public GameObject MainPlayer
  {
    get { return m_mainPlayer; }
  }

  public List<GameObject> Players
  {
    get { return m_players; }
  }

  public CameraController GameplayCamera
  {
    get { return m_cameraController; }
  }

  public int CurrentLevel
  {
    // Truncates the float level; the setter drops any fractional progress.
    get { return (int) m_level; }
    set { m_level = value; }
  }

  public Rules.Scene SceneDefinition
  {
    get { return m_sceneDef; }
  }
  private GameObject m_lightingRig = null;
  public GameObject LightingRig
  {
    get { return m_lightingRig; }
  }

  /// <summary>
  /// Builds the level in a fixed order: definition, layers, camera, random seed, lighting, node
  /// tables, pools, preload nodes, collectables, event sort, then players and the camera clip
  /// plane. mainPlayerID is compared with the upper-cased spawn name, so it must be upper case to
  /// match.
  /// </summary>
  public void Initialize(CommonLevelManagerCallbacks callbacks, string mainPlayerID)
  {
    SettingUpLevel = true;
    m_callbacks = callbacks;

    // The result is stored in the session as currentScene even when the lookup returns null.
    m_sceneDef = Rules.RulesManager.Instance().GetByName<Rules.Scene>(Singleton<GameManager>.Instance.SessionData.sceneDefinitionName, true);
    Singleton<GameManager>.Instance.SessionData.currentScene = m_sceneDef;

    if (m_sceneDef == null)
      return;

    this.m_incrementingEventNodeID = 0;

    // Spawn nodes and level layers are only found if they already exist in the loaded scene.
    m_sceneSpawnNodes = FindObjectsOfType(typeof(SpawnNode)) as SpawnNode[];
    this.IsChaseLevel = m_sceneDef.tags.Contains("BossLevel");
    this.IsTutorialLevel = m_sceneDef.tags.Contains("tutorial");

    // Init level layers
    LevelLayer[] levelLayers = FindObjectsOfType(typeof(LevelLayer)) as LevelLayer[];
    // Without any LevelLayer, setup stops here, before the camera, node tables and players are
    // set.
    if (levelLayers == null
      || levelLayers.Length == 0)
      return;

    foreach (LevelLayer layer in levelLayers)
    {
      // Dictionary.Add throws if two LevelLayer objects share the same layer.
      m_layerPositions.Add(layer.m_prefabGroupLayer, layer);
    }

    m_cameraController = FindObjectOfType(typeof(CameraController)) as CameraController;

    // Must do the static listener here, because we need hook a listener that would remove
    // all the static listeners
    GameManager.Instance.OnPreTransitionScene += this.levelManager_OnPreTransitionScene;
    // Reseeding happens before any layer is executed or node activated, since ActivateNextNode
    // draws on m_sceneDef.Rand.
    m_sceneDef.ResetRandomSeed();
    m_sceneDef.Reset();

    // The level and its per-group step come from the definition on every Initialize.
    this.m_level = m_sceneDef.level;
    this.m_levelIncrease = m_sceneDef.levelIncrease;

    // Some custom on enter here
    GetCallbacks<CommonLevelManagerCallbacks>().OnEnterGameScene();

    // Enable skybox
    if (m_sceneDef.skybox != null
      && !string.IsNullOrEmpty(m_sceneDef.skybox.texture))
    {
      // The skybox object comes from the SkyBox asset, and its texture from the definition's name
      // under Textures/.
      m_skybox = Instantiate(AssetManager.Instance.GetAsset("SkyBox", string.Empty)) as GameObject;
      m_skybox.GetComponent<Skybox>().SetTexture(AssetManager.Instance.GetAsset(m_sceneDef.skybox.texture, "Textures/") as Texture);
    }

    if (m_sceneDef.musicTrigger != null)
    {
      Audio.AudioManager.Instance.AddMusicTrigger(m_sceneDef.musicTrigger);
    }

    // Lighting rig for the whole scene
    string lightingRigEffect = m_sceneDef.data.GetMaybe("LightingRig");
    int quality = 0;
    if (Singleton<GameManager>.Instance.SessionData.currentChallengeGameplay != null)
    {
      // Each challenge gameplay entry with a lightingRigEffect value replaces the scene's
      // LightingRig, so the last such entry in the list wins.
      for (int gcIndex = 0, numGC = Singleton<GameManager>.Instance.SessionData.currentChallengeGameplay.Count; 
        gcIndex < numGC;
        ++gcIndex)
      {
        Rules.ChallengeGameplay gc = Singleton<GameManager>.Instance.SessionData.currentChallengeGameplay[gcIndex];
        string gcLightingRigEffect =  gc.data.GetMaybe("lightingRigEffect");
        if ( gcLightingRigEffect != null ) 
        {
          lightingRigEffect = gcLightingRigEffect;
        }
      }
    }
    if ( quality > 0 ) 
    {
      string LightingRigQuality = m_sceneDef.data.GetMaybe("LightingRig" + quality);
      if (!string.IsNullOrEmpty(LightingRigQuality))
      {
        lightingRigEffect = LightingRigQuality;
      }
    }
    if (!string.IsNullOrEmpty(lightingRigEffect))
    {
      // A name with no matching asset under LightingRigs/ leaves m_lightingRig null.
      UnityEngine.Object asset = AssetManager.Instance.GetAsset(lightingRigEffect, "LightingRigs/");
      if (asset != null)
        m_lightingRig = Instantiate(asset) as GameObject;
    }
    // Camera VFX
    string cameraVFX = m_sceneDef.data.GetMaybe("CameraVFX");
    if (!string.IsNullOrEmpty(cameraVFX))
    {
      UnityEngine.Object asset = AssetManager.Instance.GetAsset(cameraVFX, "VFX/env/");
      if (asset != null)
      {
        GameObject VFX = Instantiate(asset) as GameObject;
        // Parented to the gameplay camera at zero local offset so the effect moves with it; this
        // needs a CameraController in the scene.
        VFX.transform.parent = LevelManager.Instance.GameplayCamera.gameObject.transform;
        VFX.transform.localPosition = new Vector3(0f,0f,0f);
      }
    }

    List<Rules.PrefabGroupLayer> layers = m_sceneDef.GetLayers();
    foreach (Rules.PrefabGroupLayer layer in layers)
    {
      // Add to container
      m_currentSceneNode.Add(layer, null);
      // Each layer gets a key in all three tables before any activation, so the indexers in
      // ActivateNextNode find it; a layer listed twice makes Add throw.
      m_sceneNodeTable.Add(layer, null);
      m_currentActivePrefabGroups.Add(layer, null);

      // Generate prefab names
      m_sceneNodeTable[layer] = m_sceneDef.ExecuteLayer(layer);

      // Reset spawn instance numbers
      foreach (Rules.SceneNodeDescription scd in m_sceneNodeTable[layer])
      {
        // Instance counts are reset on the spawn policies of every description's group, possibly
        // on the same group more than once.
        foreach (Rules.SpawnPolicy sp in scd.prefabGroupPointer.instanceSpawnPolicyList)
        {
          sp.ResetInstanceValues();
        }
      }
    }

    // Set up pools
    List<string> nodeNames = m_sceneDef.GetStringListOfAllAssets();
    // One instance per asset is created and recycled at once, so each pool starts with a free,
    // inactive node; names that fail to load are skipped.
    for (int i = 0, count = nodeNames.Count; i < count; ++i)
    {
      CommonSceneNode sceneNode = CreateSceneNode(nodeNames[i]);
      if (sceneNode != null)
      {
        RecycleSceneNode(sceneNode);
      }
    }

    // Activate preload nodes
    foreach (Rules.PrefabGroupLayer layer in layers)
    {
      // Each layer gets preloadCount activations; once a layer's queue runs out, the extra calls
      // return false and do nothing.
      ActivateNextNode(layer, (int) m_sceneDef.preloadCount);
    }

    // Collectables are set up only after the preload nodes and their event nodes exist.
    GetCallbacks<CommonLevelManagerCallbacks>().SetupCollectables();

    // Sort event nodes
    m_eventNodeByDistance.Sort(eventNodeComparer);

    // Spawn all players
    List<Rules.PlayerSpawn> playerSpawns = m_sceneDef.playerSpawnList;
    // First pass: only the first spawn whose upper-cased name equals mainPlayerID and that has
    // character data becomes the main player, so it is always first in m_players.
    foreach (Rules.PlayerSpawn spawn in playerSpawns)
    {
      if (spawn.player.ToUpper().Equals(mainPlayerID) && Singleton<GameManager>.Instance.SessionData.characterData.ContainsKey(spawn.player))
      {
        GameObject entity = GetCallbacks<CommonLevelManagerCallbacks>().SpawnPlayer(spawn);
        GetCallbacks<CommonLevelManagerCallbacks>().SetupPlayer(spawn, entity);
        m_mainPlayer = entity;
        GetCallbacks<CommonLevelManagerCallbacks>().SetupMainPlayer(spawn, m_mainPlayer);
        // OnPlayerSpawned fires before the override position below is applied.
        entity.GetComponent<EntityController>().OnPlayerSpawned.Invoke(null);
        // HACK: override the spawn pos when there is a spawn object in scene
        GameObject playerOverrideSpawn = GameObject.Find("playerOverrideSpawn");
        if (playerOverrideSpawn != null)
        { // use the scene position as the spawn point
          entity.transform.position = playerOverrideSpawn.transform.position;
        }
        m_players.Add(entity);
        break;
      }
    }

    // Without a main player no other players spawn, the clip plane is not set and SettingUpLevel
    // stays true.
    if (m_mainPlayer == null)
    {
      return;
    }
    // Second pass: every other spawn that has character data becomes a non-user player.
    foreach (Rules.PlayerSpawn spawn in playerSpawns)
    {
      if (Singleton<GameManager>.Instance.SessionData.characterData.ContainsKey(spawn.player)
        && !spawn.player.ToUpper().Equals(mainPlayerID))
      {
        GameObject entity = GetCallbacks<CommonLevelManagerCallbacks>().SpawnPlayer(spawn);
        GetCallbacks<CommonLevelManagerCallbacks>().SetupPlayer(spawn, entity);
        GetCallbacks<CommonLevelManagerCallbacks>().SetupNonUserPlayer(spawn, entity);
        entity.GetComponent<EntityController>().OnPlayerSpawned.Invoke(null);
        m_players.Add(entity);
      }
    }

    // Setup level after
    float fogStart, fogEnd;
    this.GetFogStartAndEnd(out fogStart, out fogEnd);
    
    // -1 means the clip plane follows the fog: fogEnd 120 gives 130, and at quality level 0 fogEnd
    // is capped at 75, giving 85.
    if(m_sceneDef.farClipPlane != -1)
    {
      GameplayCamera.camera.farClipPlane = m_sceneDef.farClipPlane;
    }
    else
    {
      GameplayCamera.camera.farClipPlane = fogEnd + 10;
    }

    // Set up callbacks
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelComplete += GetCallbacks<CommonLevelManagerCallbacks>().levelEvent_OnLevelComplete;
    // Both handlers are attached to the callbacks' own events, so the OnLevelQuit call in
    // QuitLevel reaches levelEvent_OnLevelQuit.
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelQuit += GetCallbacks<CommonLevelManagerCallbacks>().levelEvent_OnLevelQuit;

    // From here on, RegisterEventNodes sorts the new range after each node it adds.
    SettingUpLevel = false;

    // Make sure the music is actually restarted
    // Do this in case the AddtMusicTrigger did not stop the music in case
    // we are looping the same track as the previous level, this happens
    // often in tutorial
    Audio.AudioManager.Instance.stopLoopingMusic = false;
    Audio.AudioManager.Instance.PauseMusic();
    Audio.AudioManager.Instance.UnPauseMusic();
  }

  /// <summary>
  /// Removes itself after the first scene transition, so OnLeaveGameScene runs once for each
  /// Initialize.
  /// </summary>
  private void levelManager_OnPreTransitionScene()
  {
    GetCallbacks<CommonLevelManagerCallbacks>().OnLeaveGameScene();
    GameManager.Instance.OnPreTransitionScene -= this.levelManager_OnPreTransitionScene;
  }

  /// <summary>
  /// Raises OnLevelStart, then fires level_start on each player that has a RulesHandle, with the
  /// player as both source and target; players without one are skipped.
  /// </summary>
  public void StartLevel()
  {
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelStart(null);
    foreach(GameObject player in m_players)
    {
      RulesHandle rules = player.GetComponent<RulesHandle>();
      if(rules != null)
      {
        rules.FireEvent("level_start", player, player);
      }
    }
  }

  /// <summary>
  /// The quit handlers always receive a new, empty Hashtable.
  /// </summary>
  public void QuitLevel()
  {
    Hashtable data = new Hashtable();
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelQuit(data);
  }

  /// <summary>
  /// Activates up to count nodes; a failed activation is ignored and the loop carries on.
  /// </summary>
  public void ActivateNextNode(Rules.PrefabGroupLayer layer, int count)
  {
    for (int i = 0; i < count; i++)
    {
      ActivateNextNode(layer);
    }
  }

  /// <summary>
  /// Places the next node or nodes of a layer. When the current node's group has a negative count,
  /// that group runs again with the scene random generator and every resulting prefab is reused in
  /// a chain. Otherwise descriptions are popped from the queue until one reuses; those whose prefab
  /// cannot load are lost. Returns false for an unknown layer or when nothing is placed.
  /// </summary>
  public bool ActivateNextNode(Rules.PrefabGroupLayer layer)
  {
    // Ignore if layer isn't found
    if (!m_sceneNodeTable.ContainsKey(layer))
      return false;

    List<Rules.SceneNodeDescription> sceneNodeNames = m_sceneNodeTable[layer];
    List<Rules.SceneNodeDescription> activatedDescriptions = new List<Rules.SceneNodeDescription>();
    List<CommonSceneNode> activatedSceneNodes = new List<CommonSceneNode>();
    CommonSceneNode prev = m_currentSceneNode[layer];
    // prev is null on a layer's first activation, so the first node always comes from the queue.
    if (prev != null && prev.prefabGroupDef.count < 0)
    {
      prev.prefabGroupDef.Execute(activatedDescriptions, m_sceneDef.Rand, null, null);
      for (int i = 0; i < activatedDescriptions.Count; )
      {
        CommonSceneNode reused = ReuseSceneNode(activatedDescriptions[i].prefabName);
        if (reused != null)
        {
          activatedSceneNodes.Add(reused);
          ++i;
        }
        else
        {
          // i is not advanced after RemoveAt, so the next description is checked at the same
          // index.
          activatedDescriptions.RemoveAt(i);
        }
      }
    }
    else
    {
      while (sceneNodeNames.Count > 0)
      {
        activatedDescriptions.Add(sceneNodeNames[0]);
        sceneNodeNames.RemoveAt(0);
        // The list is empty at the start of each pass, so index 0 is the description just taken
        // from the queue.
        CommonSceneNode sceneNode = ReuseSceneNode(activatedDescriptions[0].prefabName);
        if (sceneNode != null)
        {
          activatedSceneNodes.Add(sceneNode);
          break;
        }
        activatedDescriptions.RemoveAt(0);
      }
    }

    int sceneNodeCount = activatedSceneNodes.Count;
    if (sceneNodeCount == 0)
      return false;

    // activatedDescriptions[i] must line up with activatedSceneNodes[i]. In the repeat branch a
    // failed reuse drops its description, so the two lists stay aligned.
    for (int i = 0; i < sceneNodeCount; ++i)
    {
      CommonSceneNode sceneNode = activatedSceneNodes[i];
      Rules.SceneNodeDescription scd = activatedDescriptions[i];

      // Assign properties
      sceneNode.m_index = m_levelPrefabIndex++;

      // Add active scene nodes 
      if (!m_activeSceneNodes.ContainsKey(layer))
      {
        // The active list for a layer is created on its first activation.
        m_activeSceneNodes.Add(layer, new List<CommonSceneNode>());
      }
      m_activeSceneNodes[layer].Add(sceneNode);

      // Assign current node
      if (m_currentSceneNode[layer] == null
        || m_currentSceneNode[layer] != sceneNode)
      {
        // m_layer is set here and later read by DeactivateNode and RegisterEventNodes.
        m_currentSceneNode[layer] = sceneNode;
        sceneNode.m_layer = layer;
      }

      // Move positions
      Vector3 newPosition = m_layerPositions[layer].transform.position;
      // With no previous node, the node sits unturned at its LevelLayer position; a layer without
      // a LevelLayer throws on the lookup above.
      if (prev != null)
      {
        prev.m_next = sceneNode;
        // The link runs both ways, so RecycleSceneNode can cut it from either side.
        sceneNode.m_prev = prev;
        Transform prevControlPoint = prev.GetLastControlPoint(0);
        Transform sceneControlPoint = sceneNode.GetFirstControlPoint(0);

        // adjust rotation of node
        Vector3 forward1 = prevControlPoint.forward;
        Vector3 forward2 = sceneControlPoint.forward;
        forward1.y = 0.0f;
        // Flattening to the XZ plane means only the heading is matched and slopes are left alone.
        forward2.y = 0.0f;
        float angle = Vector3.Angle(forward1, forward2);
        Vector3 cross = Vector3.Cross(forward2, forward1);
        // Vector3.Angle is unsigned (0 to 180), so the cross product's y sign picks the direction:
        // previous exit along +Z and new entry along +X give 90, Cross(+X, +Z).y is -1, so the
        // node turns by -90.
        if (cross.y < 0.0f)
          angle = -angle;

        sceneNode.transform.Rotate(this.transform.up, angle);
        // Translation comes after rotation so the offset uses the turned first control point: a
        // previous end at (0,0,50) and a first point offset of (0,0,-5) place the node at
        // (0,0,55).
        newPosition = prev.GetLastControlPoint(0).transform.position;

        Vector3 offset = sceneNode.GetFirstControlPoint(0).transform.position - sceneNode.transform.position;
        newPosition -= offset;
      }
      sceneNode.transform.position = newPosition;

      // Update level if it is a new prefab group
      if (m_currentActivePrefabGroups[layer] != scd.prefabGroupPointer)
      {
        // Also fires on each layer's first node, because the stored group starts as null, so every
        // layer adds steps to the shared level.
        m_level += m_levelIncrease;
      }
      sceneNode.SetSpawnPolicyList(scd.prefabGroupPointer.instanceSpawnPolicyList);
      sceneNode.SetCameraPolicList(scd.prefabGroupPointer.cameraPolicyList);
      sceneNode.prefabGroupDef = scd.prefabGroupPointer;
      sceneNode.musicTrigger = scd.prefabGroupPointer.musicTrigger;
      m_currentActivePrefabGroups[layer] = scd.prefabGroupPointer;
      // Event nodes are registered only after the node is placed and its group assigned.
      RegisterEventNodes(sceneNode);

      // Chaining prev lets the repeat branch link and place several nodes in one call.
      prev = sceneNode;
    }

    return true;
  }

  /// <summary>
  /// Deactivates the oldest node of the layer, found by walking back from the current node.
  /// </summary>
  public void DeactivateNode(Rules.PrefabGroupLayer layer)
  {
    DeactivateNode(this.GetFirstActiveSceneNode(layer));
  }

  /// <summary>
  /// The node must have been activated, so that m_layer is set and its active list exists.
  /// </summary>
  public void DeactivateNode(CommonSceneNode node)
  {
    if (node != null)
    {
      RecycleSceneNode(node);
      m_activeSceneNodes[node.m_layer].Remove(node);
    }
  }

  //------------------------------------------------------

  public SpawnNode GetSceneSpawnNodeWithTag(string tag)
  {
    // Returns the first spawn node whose tag equals the given tag exactly (ordinal), or null; it
    // needs Initialize to have filled m_sceneSpawnNodes.
    SpawnNode node = null;
    foreach (SpawnNode spawnNode in m_sceneSpawnNodes)
    {
      if (spawnNode.m_spawnTag.Equals(tag))
      {
        node = spawnNode;
        break;
      }
    }

    return node;
  }

  /// <summary>
  /// Brute-force search over every active spline; both outputs stay null when there are no
  /// candidate points.
  /// </summary>
  public void GetClosestSplineFromPosition(Vector3 position, out Spline spline, out Transform node)
  {
    Spline closestSpline = null;
    Transform closestNode = null;

    float distSquared = 0.0f;
    foreach (Spline s in m_activeSplines)
    {
      // Every control point except the last of each spline is a candidate.
      for (int i = 0; i < s.m_controlPoints.Length - 1; ++i)
      {
        float dist = Vector3.SqrMagnitude(s.m_controlPoints[i].position - position);
        // The first candidate seeds distSquared; squared distances keep the same order as real
        // distances without a square root.
        if (closestNode == null || dist < distSquared)
        {
          closestSpline = s;
          closestNode = s.m_controlPoints[i];
          distSquared = dist;
        }
      }
    }
    spline = closestSpline;
    node = closestNode;
  }

  /// <summary>
  /// At quality level 0, fogEnd is capped at 75 and fogStart keeps its ratio: 60 and 150 give a
  /// ratio of 0.4, so the result is 30 and 75.
  /// </summary>
  private void GetFogStartAndEnd(out float fogStart, out float fogEnd)
  {
    fogStart = m_sceneDef.fogStart;
    fogEnd = m_sceneDef.fogEnd;
    if (QualitySettings.GetQualityLevel() == 0)
    {
      float maxFog = 75f;
      float percentage = fogStart / fogEnd;
      fogEnd = Mathf.Min(maxFog, fogEnd);
      fogStart = fogEnd * percentage;
    }
  }

  /// <summary>
  /// Loads a prefab from Level/, instantiates it, adds it to the pool and applies fog, low-quality
  /// culling and shader LOD to it. An empty name, a missing asset or a prefab without a
  /// CommonSceneNode returns null, and in the last case the instance is destroyed.
  /// </summary>
  private CommonSceneNode CreateSceneNode(string prefabName)
  {
    CommonSceneNode sceneNode = null;
    if (!string.IsNullOrEmpty(prefabName))
    {
      UnityEngine.Object asset = AssetManager.Instance.GetAsset(prefabName, "Level/");
      if (asset == null)
      {
        return null;
      }

      GameObject newLevelNode = Instantiate(asset) as GameObject;
      newLevelNode.SetActive(true);
      sceneNode = newLevelNode.GetComponent<CommonSceneNode>();
      if (sceneNode == null)
      {
        // Destroy if there is an issue with the prefab
        Destroy(newLevelNode);
        return null;
      }

      // Adding pool here
      if (!m_levelNodePool.ContainsKey(prefabName))
      {
        m_levelNodePool.Add(prefabName, new List<CommonSceneNode>());
      }
      // The pool holds the node from here, so ReuseSceneNode can find it when it is free.
      m_levelNodePool[prefabName].Add(sceneNode);

      // Set fog
      float fogStart;
      float fogEnd;
      this.GetFogStartAndEnd(out fogStart, out fogEnd);

      // fogColor must be four comma-separated invariant-culture numbers, such as "0.5,0.6,0.7,1",
      // read as r, g, b, a; fewer parts throw IndexOutOfRangeException and bad numbers throw
      // FormatException.
      string[] fogColorString = m_sceneDef.fogColor.Split(',');
      Color fogColor = new Color(
        Convert.ToSingle(fogColorString[0], CultureInfo.InvariantCulture),
        Convert.ToSingle(fogColorString[1], CultureInfo.InvariantCulture),
        Convert.ToSingle(fogColorString[2], CultureInfo.InvariantCulture),
        Convert.ToSingle(fogColorString[3], CultureInfo.InvariantCulture));

      Renderer[] renderers = newLevelNode.GetComponentsInChildren<Renderer>();
      foreach (Renderer renderer in renderers)
      {
        // At quality level 0, objects whose names start with rocks or light are switched off.
        if (QualitySettings.GetQualityLevel() == 0)
        {
          // disable any when quality is low
          if (renderer.gameObject.name.StartsWith("rocks"))
          {
            renderer.gameObject.SetActive(false);
          }
          else if (renderer.gameObject.name.StartsWith("light"))
          {
            renderer.gameObject.SetActive(false);
          }
        }

        // lodApplied limits each renderer to one DynamicShaderLOD even if several of its materials
        // use the DetailFog shader.
        bool lodApplied = false;
        foreach (Material mat in renderer.materials)
        {
          // Hack for minos mine that uses a custom shader
          if (mat.HasProperty("_FogStart"))
          {
            // Only materials that expose _FogStart get the scene fog values and colour.
            mat.SetFloat("_FogStart", fogStart);
            mat.SetFloat("_FogEnd", fogEnd);
            mat.SetColor("_FogColor", fogColor);
          }
          if (!lodApplied && mat.shader.name.Contains("GARLETOR/DetailFog"))
          { // only applys once per renderer
            lodApplied = true;
            // change shader when the platform is not close to the camera
            DynamicShaderLOD lod = renderer.gameObject.AddComponent("DynamicShaderLOD") as DynamicShaderLOD;
            lod.fullShader = mat.shader;
            lod.reducedShader = Shader.Find("GARLETOR/FlatFog");
            // The switch distance is never below 65: fogEnd 300 gives 120, and fogEnd 100 gives
            // 65.
            lod.lodDistance = Math.Max(65,fogEnd * 0.4f);
          }
        }
      }

      // Delete animators on non-animating meshes
      Animator[] animators = newLevelNode.GetComponentsInChildren<Animator>();
      foreach ( Animator animator in animators )
      {
        // The check covers the whole prefab, not each animator: if the prefab has no skinned mesh
        // renderer, every Animator is destroyed, otherwise all are kept.
        SkinnedMeshRenderer[] skinnedMeshRenderer = newLevelNode.GetComponentsInChildren<SkinnedMeshRenderer>();
        if(skinnedMeshRenderer.Length == 0)
        {
          Destroy(animator);
        }
      }
    }

    return sceneNode;
  }

  /// <summary>
  /// Takes the first free pooled instance of the prefab or creates a new one, then resets it, marks
  /// it occupied and activates it.
  /// </summary>
  private CommonSceneNode ReuseSceneNode(string prefabName)
  {
    CommonSceneNode sceneNode = null;
    if (!m_levelNodePool.ContainsKey(prefabName))
    {
      m_levelNodePool.Add(prefabName, new List<CommonSceneNode>());
    }

    // Reuse node that is not occupied
    foreach (CommonSceneNode node in m_levelNodePool[prefabName])
    {
      if (!node.m_occupied)
      {
        sceneNode = node;
        break;
      }
    }

    // A newly created node is already in the pool list, so it needs no separate add.
    if (sceneNode == null)
    {
      sceneNode = CreateSceneNode(prefabName);
    }

    if (sceneNode != null)
    {
      sceneNode.Reuse();
      sceneNode.m_occupied = true;
      sceneNode.gameObject.SetActive(true);
    }

    // The rules callback runs even when sceneNode is null.
    Rules.RulesManager.Instance().callbacks.ReuseCommonNode( sceneNode );

    return sceneNode;
  }

  /// <summary>
  /// Cuts the node out of its chain from both sides, so its follower becomes the head that
  /// GetFirstActiveSceneNode finds, then hides it and drops its event nodes.
  /// </summary>
  private void RecycleSceneNode(CommonSceneNode node)
  {
    if (node.m_next != null)
      node.m_next.m_prev = null;
    if (node.m_prev != null)
      node.m_prev.m_next = null;

    node.m_next = null;
    node.m_prev = null;
    node.Recycle();
    node.m_occupied = false;
    node.gameObject.SetActive(false);

    // During pool setup the node has no registered event nodes, so the removals find nothing and
    // change nothing.
    UnregisterEventNodes(node);
  }

  /// <summary>
  /// Walks m_prev links back to the head of the layer's chain; a layer missing from the table
  /// throws on the indexer.
  /// </summary>
  public CommonSceneNode GetFirstActiveSceneNode(Rules.PrefabGroupLayer layer)
  {
    CommonSceneNode node = null;

    if (m_currentSceneNode != null)
    {
      node = m_currentSceneNode[layer];
      if (node != null)
      {
        while (node.m_prev != null)
        {
          node = node.m_prev;
        }
      }
    }

    return node;
  }

  public Vector3 GetLevelLayerStartingPosition(Rules.PrefabGroupLayer layer)
  {
    if (m_layerPositions.ContainsKey(layer))
    {
      return m_layerPositions[layer].transform.position;
    }
    // Unknown layers fall back to the world origin.
    return Vector3.zero;
  }

  private static EventNodeComparer eventNodeComparer = new EventNodeComparer();

  // Sort by distance, last to first so no additional sorting is needed
  private class EventNodeComparer : IComparer<EventNode>
  {
    /// <summary>
    /// Orders by ascending dist, smaller distances first; equal distances compare as equal.
    /// </summary>
    public int Compare(EventNode x, EventNode y)
    {
      if(x.dist > y.dist)
      {
        return 1;
      }
      else if(x.dist < y.dist)
      {
        return -1;
      }
      return 0;
    }
  }

  /// <summary>
  /// Only gameplay-layer nodes get event nodes. Each event node gets a new ID and dist = base +
  /// percentage × 0.01 × its lane's spline length: base 200, 25 percent and length 80 give 220.
  /// </summary>
  public void RegisterEventNodes(CommonSceneNode sceneNode)
  {
    if (sceneNode.m_layer == Rules.PrefabGroupLayer.GAMEPLAY)
    {
      sceneNode.DistanceValue = m_accumulatedSplineDistance;

      Spline firstSpline = null;

      // Marks where this node's entries begin, so only the appended range is sorted and the
      // earlier part keeps its order.
      int startSortIndex = m_eventNodeByDistance.Count;
      foreach (CommonSceneNode.LaneData laneData in sceneNode.m_laneData)
      {
        // Null lane entries are skipped here and in UnregisterEventNodes.
        if (laneData == null)
          continue;

        Spline splineData = laneData.splinePath;
        if(firstSpline == null)
        {
          firstSpline = splineData;
        }

        foreach (CommonSceneNode.LaneData.EventNodeData eventNodeData in laneData.eventNodes)
        {
          if (eventNodeData.eventNode != null)
          {
            float dist = m_accumulatedSplineDistance;
            dist += eventNodeData.splinePercentage * 0.01f * splineData.PathLength;
            eventNodeData.eventNode.m_ID = m_incrementingEventNodeID++;
            eventNodeData.eventNode.dist = dist;
            // Null event node entries are skipped, so they get no ID or distance.
            m_eventNodeByDistance.Add(eventNodeData.eventNode);
                
            // callback
            m_callbacks.RegisterEventNodeCallback(eventNodeData, splineData);
          }
        }
      }

      // Ignore sorting if we are loading the level, let the initial
      // Sort handle loading time
      if (!SettingUpLevel)
      {
        // Be very careful when changing the parameters, 
        // you don't want to destroy the sorting of the m_eventNodeByDistance 
        // that was already sorted before this function call
        m_eventNodeByDistance.Sort(
          startSortIndex, 
          m_eventNodeByDistance.Count - startSortIndex,
          eventNodeComparer);
      }

      // Only do this for the gameplay layer, background prefabs do not
      // count toward the distance traveled
      if (firstSpline != null)
      {
        // The base advances once per node, by the first non-null lane's spline, so lanes of other
        // lengths do not each add to it.
        m_accumulatedSplineDistance += firstSpline.PathLength;
      }
    }
  }

  /// <summary>
  /// List.Remove keeps the remaining order, so the list stays sorted; entries that are not in the
  /// list are ignored.
  /// </summary>
  public void UnregisterEventNodes(CommonSceneNode sceneNode)
  {
    int laneCount = sceneNode.GetLaneCount();
    for (int laneIndex = 0; laneIndex < laneCount; laneIndex++)
    {
      // This is the spline associated with this lane (left, right, center)
      CommonSceneNode.LaneData laneData = sceneNode.GetLaneData(laneIndex);
      if (laneData == null)
      {
        continue;
      }

      foreach (CommonSceneNode.LaneData.EventNodeData eventNodeData in laneData.eventNodes)
      {
        m_eventNodeByDistance.Remove(eventNodeData.eventNode);
      }
    }
  }

  public void ClearEventNodeTriggersInDistRange(GameObject affected, float distMin, float distMax, string eventTrigger)
  {
    // -1 means no upper bound.
    if (distMax == -1)
    {
      distMax = float.MaxValue;
    }

    for (int eventNodeIndex = 0; eventNodeIndex < m_eventNodeByDistance.Count; eventNodeIndex++)
    {
      EventNode eventNode = m_eventNodeByDistance[eventNodeIndex];

      // Both bounds are exclusive, so nodes exactly at distMin or distMax are not cleared.
      if (eventNode.dist > distMin && eventNode.dist < distMax)
      {
        eventNode.ClearTriggeredEventsByName(affected, eventTrigger);
      }
      else if (eventNode.dist > distMax)
      { // already known as sorted, we bail
        break;
      }
    }
  }

  /// <summary>
  /// Scans from searchIndex and collects nodes with dist up to distance that have not yet fired
  /// eventName for eventParent. It returns the index of the first node past distance so the caller
  /// can resume there: with distances 10, 20 and 30, distance 25 and index 0, it looks at 10 and 20
  /// and returns 2. It returns Count when every node is passed.
  /// </summary>
  public int EventNodeDistanceCheck(GameObject eventParent, string eventName, float distance, int searchIndex, out List<EventNode> eventNodes)
  {
    eventNodes = new List<EventNode>();

    for (int eventNodeIndex = searchIndex; eventNodeIndex < m_eventNodeByDistance.Count; eventNodeIndex++)
    {
      EventNode eventNode = m_eventNodeByDistance[eventNodeIndex];
      if (distance >= eventNode.dist)
      {
        if (!eventNode.GetTriggeredEventList(eventParent).Contains(eventName))
        {
          eventNodes.Add(eventNode);
        }
      }
      else
      {       
        return eventNodeIndex;
      }
    }

    return m_eventNodeByDistance.Count;
  }

  public T GetCallbacks<T>() where T : CommonLevelManagerCallbacks
  {
    // The cast throws InvalidCastException if the stored callbacks are not a T; before Initialize
    // it returns null.
    return (T)m_callbacks;
  }

  public float GetDistOfEventNode(EventNode node)
  {
    return node.dist;
  }

  public List<CommonSceneNode> GetActiveNodes(Rules.PrefabGroupLayer layer)
  {
    // Throws if the layer has never had a node activated, since its list is created on first
    // activation.
    return m_activeSceneNodes[layer];
  }
}
