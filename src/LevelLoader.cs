/*
 * Sets up level-scoped managers when the loader wakes, scales the level number by the session's
 * difficulty multiplier, and subscribes to the game's pre-transition event so that LevelManager,
 * Scores and LevelQAStats are destroyed before the scene changes.
 */
using UnityEngine;
using Rules;

public class LevelLoader : MonoBehaviour
{
	public void Awake()
	{
        // Make sure all managers have been created and initialized.
        Singleton<EntityObjectManager>.Create();
        Singleton<EntityObjectManager>.Instance.Initialize();

        Singleton<LevelManager>.Create();
        Singleton<LevelManager>.Instance.Initialize(new LevelManagerCallbacks(), "HOST");
        // This reads GameManager's session data, so GameManager must already exist. The cast
        // truncates: CurrentLevel 4 with multiplier 1.25 gives (4 + 6) * 1.25 = 12.5, which is
        // stored as 12.
        Singleton<LevelManager>.Instance.CurrentLevel = (int)((Singleton<LevelManager>.Instance.CurrentLevel + 6) * Singleton<GameManager>.Instance.SessionData.missionDifficultyMultiplier);

        Singleton<SceneController>.Create();
        Singleton<SceneController>.Instance.Initialize();

        Singleton<Scores>.Create();
        Singleton<Scores>.Instance.Initialize();

        Singleton<LevelQAStats>.Create();
        Singleton<LevelQAStats>.Instance.Initialize();

        Singleton<GameManager>.Instance.OnPreTransitionScene += transitionSceneEvent_OnPreTransitionScene;
	}

    private void transitionSceneEvent_OnPreTransitionScene()
    {
        // Release singletons we created to clean up before scene transitioned.
        Singleton<LevelManager>.Destroy();
        Singleton<Scores>.Destroy();
        Singleton<LevelQAStats>.Destroy();
    }
}
