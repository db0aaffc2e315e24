/*
 * On entry binds the controller to the level's first active gameplay scene node when a
 * LevelManager exists, then signals finish at once, acting as a one-shot setup step.
 */
using UnityEngine;

/// <summary>
/// Default collider behavior
/// </summary>
[MovementBehaviour]
public class MovementSetup : MovementBehaviour
{
    /// <summary>
    /// MovementSetup
    /// </summary>
    public MovementSetup() : base()
    {
    }

    /// <summary>
    /// OnEnterBehaviour
    /// </summary>
    /// <param name="controller"></param>
    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);

        if(Singleton<LevelManager>.Instance != null)
        {
            CommonSceneNode planarNode = Singleton<LevelManager>.Instance.GetFirstActiveSceneNode(Rules.PrefabGroupLayer.GAMEPLAY);
   
            m_controller.m_sceneNode = (SceneNode)planarNode;
        }

        OnBehaviourFinish.Invoke();
    }
}
