/*
 * Keeps the grenade, rage and health-pack boost buttons in step with the main player's inventory.
 * Start fills the cost labels from global tuning data, finds each button as the parent of its
 * enabled-state object, hides the disabled-state objects and caches the player's CombatData and
 * GameplayInputHandler. Each Update then shows a button while the player is alive and holds at
 * least one of that boost, shows the controller callouts while a controller is connected, and
 * refreshes each count label whose info object is active in the hierarchy.
 */
using UnityEngine;
using Rules;

public class BoostInfoManager : MonoBehaviour
{
    private string sfxTriggerName = "aud_sfx_boostLock_v1";

    public GameObject InventoryGrenadeInfo;
    public GameObject InventoryRageInfo;
	public GameObject InventoryHealthPackInfo;

    public GameObject DisabledGrenadeParent;
    public GameObject DisabledRageParent;
	public GameObject DisabledHealthPackParent;

    public GameObject EnabledGrenadeParent;
    public GameObject EnabledRageParent;
	public GameObject EnabledHealthPackParent;

    public GameObject GrenadeButtonCallout;
    public GameObject RageButtonCallout;
	public GameObject HealthPackButtonCallout;

    public GameObject BuyGrenadeInfo;
    public GameObject BuyRageInfo;

    public UILabel GrenadeInventoryLabel;
    public UILabel RageInventoryLabel;
	public UILabel HealthPackInventoryLabel;

    public UILabel GrenadeCost;
    public UILabel RageCost;

    private SFXTrigger sfxTrigger;

    /// <summary>
    /// Button roots, each taken in Start as the transform parent of its Enabled...Parent object;
    /// Update toggles these whole objects rather than the enabled children.
    /// </summary>
    GameObject healthPackButton;
    GameObject grenadeButton;
    GameObject rageButton;

    CombatData mainPlayerCD;
    GameplayInputHandler inputHandler;

    // Use this for initialization
    void Start()
    {
        GameplayData gameplayData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true).gameplayData;

        if (GrenadeCost != null)
        {
            GrenadeCost.text = gameplayData.grenadeInGameCost.ToString();
        }

        if (RageCost != null)
        {
            RageCost.text = gameplayData.rageInGameCost.ToString();
        }

		if (EnabledHealthPackParent != null)
		{
			healthPackButton = EnabledHealthPackParent.transform.parent.gameObject;
		}

        if (EnabledGrenadeParent != null)
        {
            grenadeButton = EnabledGrenadeParent.transform.parent.gameObject;
        }

        if (EnabledRageParent != null)
        {
            rageButton = EnabledRageParent.transform.parent.gameObject;
        }

        if (DisabledGrenadeParent != null)
        {
            DisabledGrenadeParent.SetActive(false);
        }

        if (DisabledRageParent != null)
        {
            DisabledRageParent.SetActive(false);
        }

		if (DisabledHealthPackParent != null)
		{
			DisabledHealthPackParent.SetActive(false);
		}

        // Without a LevelManager, mainPlayerCD and inputHandler stay null and Update does nothing.
        if ( LevelManager.Exists )
        {
            // MainPlayer is read without a null check here, so Start needs a main player whenever
            // LevelManager exists.
            mainPlayerCD = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();

            if (mainPlayerCD != null)
            {
                inputHandler = mainPlayerCD.gameObject.GetComponent<GameplayInputHandler>();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Both references are set only in Start, so if either is missing then, this HUD is never
        // updated afterwards.
        if (mainPlayerCD == null || inputHandler == null)
        {
            return;
        }
		// The keys "g", "r" and "hp" select the grenade, rage and health-pack counts. A count of
		// zero or less, or a dead player, hides the button, and the activeSelf checks mean
		// SetActive runs only when the state changes.
		if (BoostCombatHelpers.GetNumInGameBoosts(mainPlayerCD, "g") <= 0 || !mainPlayerCD.IsAlive)
        {
            //Turn off button
            if (grenadeButton.activeSelf)
            {
				grenadeButton.SetActive(false); 
            }         
        }
        else 
        {
			// Re-showing a button also hides its disabled-state child.
			if (!grenadeButton.activeSelf)
			{
				grenadeButton.SetActive(true);
                DisabledGrenadeParent.SetActive(false);
			}
		}

		if (BoostCombatHelpers.GetNumInGameBoosts(mainPlayerCD, "r") <= 0 || !mainPlayerCD.IsAlive)
		{
			if (rageButton.activeSelf)
			{
				rageButton.SetActive(false);
			}
		}
		else
		{
			if (!rageButton.activeSelf)
			{
				rageButton.SetActive(true);
                DisabledRageParent.SetActive(false);
			}
		}

		//health pack
		if (BoostCombatHelpers.GetNumInGameBoosts(mainPlayerCD, "hp") <= 0 || !mainPlayerCD.IsAlive)
		{
			if (healthPackButton.activeSelf)
			{
				healthPackButton.SetActive(false);
			}
				
		}
		else
		{
			if (!healthPackButton.activeSelf)
			{
				healthPackButton.SetActive(true);
				DisabledHealthPackParent.SetActive(false);		
			}
		}

        // Callouts are set every frame, not only on change, so they follow a controller being
        // plugged in or removed straight away.
        if (inputHandler.IsControllerConnected())
        {
            GrenadeButtonCallout.SetActive(true);
            RageButtonCallout.SetActive(true);
            HealthPackButtonCallout.SetActive(true);
        }
        else
        {
            GrenadeButtonCallout.SetActive(false);
            RageButtonCallout.SetActive(false);
			HealthPackButtonCallout.SetActive(false);
        }

        //Inventory labels
        if (InventoryGrenadeInfo.activeInHierarchy)
        {
			GrenadeInventoryLabel.text = BoostCombatHelpers.GetNumInGameBoosts(mainPlayerCD, "g").ToString();
        }

        if (InventoryRageInfo.activeInHierarchy)
        {
			RageInventoryLabel.text = BoostCombatHelpers.GetNumInGameBoosts(mainPlayerCD, "r").ToString();
        }

		if (InventoryHealthPackInfo.activeInHierarchy)
		{
			HealthPackInventoryLabel.text = BoostCombatHelpers.GetNumInGameBoosts(mainPlayerCD, "hp").ToString();
		}
    }
}
