/*
 * Waits for the game loader to report ready, then runs down a short timer. Once the game manager
 * exists and the online state has settled on one of four values, it moves to the next scene. A
 * debug path can jump straight into gameplay with a chosen scene definition; otherwise a debug
 * flag picks the campaign screen over the landing screen.
 */
using UnityEngine;

public class GameLoaderScreen : MonoBehaviour
{

    /// <summary>
    /// When true and m_debugSceneDef is non-empty, menus are skipped and gameplay loads with that
    /// scene definition.
    /// </summary>
    public bool skipToGameplay = false;
    public GameLoader m_gameLoader;
    public float m_screenTransitionTimer = 2f; //how long to wait before switching to the next screen

    public string m_debugSceneDef = string.Empty;
    public GameObject ConfidentialParent;


    public void Awake()
    {
        //Turn the confidential stuff off, very important!
        if (ConfidentialParent != null)
        {
            ConfidentialParent.SetActive(false);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // Returns on every frame until the loader is ready, so the timer below only starts
        // counting once loading has finished.
        while (!GameLoader.Ready)
        {
            return;
        }
        m_screenTransitionTimer -= Time.deltaTime;
        // With the default 2 seconds at 60 frames a second this passes after about 120 ready
        // frames; from then on the checks below repeat each frame until switching is allowed.
        if (m_screenTransitionTimer <= 0f)
        {
            if (Singleton<GameManager>.Exists)
            {
                bool readyToSwitch = false;
                // Any other online state leaves readyToSwitch false, so the screen stays put and
                // tries again next frame.
                if (Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.MISSING_NETWORKS ||
                    Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.NEW_USER ||
                    Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.OFFLINE ||
                    Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
                {
                    readyToSwitch = true;
                }

                if (readyToSwitch)
                {
                    GameManager gameManager = Singleton<GameManager>.Instance;


                    if (skipToGameplay && !string.IsNullOrEmpty(m_debugSceneDef))
                    {
                        gameManager.SessionData.sceneDefinitionName = m_debugSceneDef;
                        // A host entry already in the session is kept; only a missing one is
                        // filled from the saved last character, or ultraMarine when none was
                        // saved.
                        if (gameManager.SessionData.characterData.ContainsKey("host") == false)
                        {
                            //Grab the last character used
                            string selectedMarine = gameManager.SavedData.PersistentPlayerData.currentCharacterName ?? "ultraMarine";
                            gameManager.SessionData.characterData.Add(
                                "host",
                                selectedMarine
                            );
                        }

                        gameManager.TransitionScene("1. prototype_level", true);
                    }
                    else
                    {
                        if (gameManager.m_debug != null && gameManager.m_debug.debugSkipSplashScreens)
                        {
                            gameManager.TransitionScene("campaign_screen", true);
                        }
                        else
                        {
                            gameManager.TransitionScene("LandingScreen", true);
                        }
                    }


                }
            }
        }
	}
}
