using UnityEngine;
using System.Collections.Generic;
using Rules;

/// <summary>
/// For arena levels, tell the level manager the next node to activate when this entity has enetered it.
/// </summary>
public class EndlessMarker : MonoBehaviour 
{
	public string layerName = "GAMEPLAY";
	/// <summary>
	/// Worked out from layerName in Start; until then it holds GAMEPLAY.
	/// </summary>
	private PrefabGroupLayer layer = PrefabGroupLayer.GAMEPLAY; // this is used internally but because of serialization issues, we cant store here

    /// <summary>
    /// Once this many nodes are active on the layer, one is deactivated on each entry.
    /// </summary>
    public int minimumToDespawn = 10;

	public void Start()
	{
        layer = RulesAffectCallbacks.GetLayer(layerName);
	}

    public void OnDestroy()
    {
    }

    public void OnTriggerEnter(UnityEngine.Collider other)
    {
		// Only the main player moves the level on; other players and entities do not.
		if (LevelManager.Exists && other.gameObject == LevelManager.Instance.MainPlayer)
		{        
            // check for load
			LevelManager.Instance.ActivateNextNode( layer );

            // check for despawn
            List<CommonSceneNode> nodelist = LevelManager.Instance.GetActiveNodes(layer);
            // Checked after activating, so the count already includes the node that was just
            // added.
            if (nodelist.Count >= minimumToDespawn)
            {
                LevelManager.Instance.DeactivateNode(layer);
		}
        }
    }
}
