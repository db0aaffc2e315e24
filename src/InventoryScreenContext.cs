/*
 * Runs the character management screen. It shows the current character's model and equipped gear
 * and lists owned inventory beside store, armoury, supply cache and post-mission reward items, and
 * it handles buying, claiming, equipping, selling and upgrading them. Start loads saved player
 * data, creates the CommonInventoryManager singleton with this object as its callbacks, and
 * collects the current character's rewards. The overrides here fill each InventoryComponentHandler
 * according to its name, build item statuses from saved store data, and map each inventory state
 * to selection and invoke handlers. Most actions change item state through the manager and set
 * flags, and LateUpdate turns those flags into one handler refresh and reselection per frame.
 * Store grid rebuilds run as coroutines kept one at a time by the static FillingOutStoreICH flag.
 */
using Audio;
using Rules;
using TalviNia;
using PelreTor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Utilities;
using UnityEngine;

/// <summary>
/// Screen controller built on CommonInventoryCallbacks. The serialized GameObjects, grids and
/// prefabs are scene references. The readonly numbers below size the purchasable inventory rows.
/// </summary>
public class InventoryScreenContext : CommonInventoryCallbacks 
{
	/// <summary>
	/// Root of the main-hand slot display. PopulateMainHandInventoryComponent puts a single item
	/// row under it, and DeselectAllEquippedItems clears the first InventoryItemModule found
	/// beneath it. The six slot roots that follow work the same way for their slots.
	/// </summary>
	[SerializeField]
	public GameObject m_MainHandGO;

	[SerializeField]
	public GameObject m_OffHandGO;

	[SerializeField]
	public GameObject m_ArmorUpperGO;

	[SerializeField]
	public GameObject m_ArmorHeadGO;

	[SerializeField]
	public GameObject m_ArmorLowerGO;

	[SerializeField]
	public GameObject m_AccessoryGO;

	[SerializeField]
	public GameObject m_CompanionGO;

	[SerializeField]
	public GameObject m_categoryPrefab;

	/// <summary>
	/// Grid of owned inventory rows. Its InventoryComponentHandler is the one named "Inventory",
	/// and its grandparent carries the InventoryPanelModule that locks and unlocks whole rows.
	/// </summary>
	[SerializeField]
	public UIGrid m_InventoryGrid;

	/// <summary>
	/// Grid for the store, armoury, supply cache and reward rows. Its handler's categories are
	/// searched by name in Start, and coroutines rebuild its children.
	/// </summary>
	[SerializeField]
	public UIGrid m_StoreGrid;

	/// <summary>
	/// Row prefab for inventory and equipped slot items. AddItemButton and
	/// PopulateCommonInventoryComponent instantiate it only when the target has too few children to
	/// reuse.
	/// </summary>
	[SerializeField]
	public GameObject m_InventoryItemPrefab;

	[SerializeField]
	public GameObject m_StoreItemPrefab;

	/// <summary>
	/// Line prefab that AddAttributeStringToGrid instantiates when a description grid has fewer
	/// children than there are lines to show.
	/// </summary>
	[SerializeField]
	public GameObject m_ItemAttribute;

	[SerializeField]
	public Color RestXPColour = Color.cyan;

	/// <summary>
	/// Names of ModifierType members to track. GetCharacterAttributesToManage silently drops any
	/// name that is not a defined member of the enum.
	/// </summary>
	public List<string> ValidModifiers;

	/// <summary>
	/// Icons indexed by the categoryIcon argument of AddItemButton. An index past the end throws.
	/// </summary>
	public Texture[] categoryIcons;

	private CommonInventoryManager m_manager;

	/// <summary>
	/// Index of the category named "Store" on the store grid's handler, found in Start. It stays -1
	/// if no category has that name, and ClaimItem and SellRewardItem switch back to it once the
	/// rewards run out.
	/// </summary>
	private int m_StoreCategory = -1;

	/// <summary>
	/// Index of the "Rewards" category on the store grid's handler. Start switches the store
	/// handler to it when the character has pending rewards.
	/// </summary>
	private int m_RewardCategory = -1;

	/// <summary>
	/// Name of an inventory row to select on the next LateUpdate. ClaimItem and CompleteTheUpgrade
	/// set it because the matching row only exists after the inventory handler has been rebuilt.
	/// </summary>
	private string m_InventoryItemSelected = string.Empty;

	/// <summary>
	/// Character model shown on screen. It comes from session data and is swapped by
	/// RefreshScreenOnCharacterChange, and equip, attribute and description lookups all read its
	/// components.
	/// </summary>
	private GameObject m_InventoryPlayer;

	/// <summary>
	/// Items per inventory row. maxInventorySize divided by this gives the unlocked row count, so a
	/// size of 8 means two rows.
	/// </summary>
	public readonly int ItemsPerInventorySlot = 4;

	/// <summary>
	/// Premium price per row already owned. The next row costs this times the unlocked row count,
	/// so going from 2 rows to 3 costs 25 * 2 = 50.
	/// </summary>
	public readonly int InventorySlotPremiumCost = 25;

	/// <summary>
	/// Total rows in the inventory panel. RefreshCharacterData locks every row from the unlocked
	/// count up to this number.
	/// </summary>
	public readonly int MaxInventorySlots = 3;

	/// <summary>
	/// Camera whose pixelRect PositionInventoryPlayer fits between the two screen anchors every
	/// frame, so the model view follows the layout.
	/// </summary>
	public Camera m_playerModelCameraScreen;

	public GameObject m_playerModelPosition;

	/// <summary>
	/// Drop areas with BoxColliders, one on each side of the character. CheckEquipInventoryItem
	/// equips a dragged inventory item whose collider bounds overlap either area.
	/// </summary>
	public GameObject m_CharacterEquipmentSlotsLeft;

	public GameObject m_CharacterEquipmentSlotsRight;

	public GameObject m_DescriptionPanel;

	public GameObject m_StoreRewardPanel;

	public GameObject m_CharacterInfo;

	/// <summary>
	/// Localized label prefixes loaded once in Start. They are static, so any script can read them
	/// once the screen has started.
	/// </summary>
	public static string currentLevelColonSpace = string.Empty;

	public static string maxPowerColonSpace = string.Empty;

	public UIScrollView equippedItemDraggablePanel;

	/// <summary>
	/// Scroll value seen in the last LateUpdate. Comparing against it means the bar's alpha is only
	/// touched when the value changes. The two fields below do the same for the other panels.
	/// </summary>
	private float equippedScrollBarPreviousValue;

	public UIScrollView selectedItemDraggablePanel;

	private float selectedItemScrollBarPreviousValue;

	public UIScrollView selectedCharacterDraggablePanel;

	private float selectedCharacterScrollBarPreviousValue;

	/// <summary>
	/// GUI camera that projects the two anchor objects to screen space for PositionInventoryPlayer.
	/// </summary>
	public Camera m_guiCamera;

	public GameObject m_screenInventoryAnchorTL;

	public GameObject m_screenInventoryAnchorBR;

	/// <summary>
	/// Seconds of delivery time removed per premium unit, read from the first GameTuningData in
	/// Start. Update divides the remaining delivery time by it.
	/// </summary>
	private float m_timeReductionPerPremium;

	/// <summary>
	/// Premium price to finish the selected InDelivery item at once. Update recomputes it every
	/// frame while such an item is current, and OnInvokedInDelivery charges it.
	/// </summary>
	private int m_currentDeliverNowCost;

	/// <summary>
	/// True until the first LateUpdate has picked the initial selection: the first store row, or
	/// the character info panel.
	/// </summary>
	private bool m_FirstLateUpdate = true;

	/// <summary>
	/// Last displayed value per attribute type. Start fills it with Add, so each type may appear
	/// only once in the manager's list. PopulateAttributes and SetAttributesToOriginal then
	/// overwrite entries.
	/// </summary>
	public Dictionary<ModifierType, float> attributeLookup = new Dictionary<ModifierType, float>();

	/// <summary>
	/// Cache of store-side item statuses keyed by item name. Store, armoury, supply and reward rows
	/// with the same name therefore share one ItemStatus object across rebuilds. SellItem drops the
	/// entry for a sold item.
	/// </summary>
	private Dictionary<string, CommonInventoryManager.ItemStatus> itemStatusLookup = new Dictionary<string, CommonInventoryManager.ItemStatus>();

	/// <summary>
	/// Pending reward items for the current character. RefreshCharacterData points it at the list
	/// stored in PersistentPlayerData.rewardItems, so removing from or clearing it changes the
	/// saved data directly.
	/// </summary>
	private List<PlayerData.StoreItem> currentCharacterRewards = new List<PlayerData.StoreItem>();

	public Camera m_characterPortrait1;

	public Camera m_characterPortrait2;

	public Camera m_characterPortrait3;

	/// <summary>
	/// Extra character models spawned 100 and 200 units right of m_playerModelPosition for the
	/// quick-switch portraits. SetupCharacterModel destroys the old model before spawning a
	/// replacement.
	/// </summary>
	private GameObject m_characterModel2;

	private GameObject m_characterModel3;

	private GameObject itemToSell;

	/// <summary>
	/// Static request to show the character info panel instead of an item. Update calls
	/// ItemSelected(null) while it is set, and SetContextCurrentItem clears it whenever an item
	/// index is applied.
	/// </summary>
	private static bool m_ShowPlayerAttributes = false;

	/// <summary>
	/// Selection saved by CacheCurrentItem. LateUpdate restores it once ResetToCurrentCachedItem
	/// sets the flag below, then resets all three fields.
	/// </summary>
	private static int m_CacheCurrentItemIndex = -1;

	private static InventoryComponentHandler m_CacheCurrentItemICH = null;

	private static bool m_ResetToCachedCurrentItem = false;

	/// <summary>
	/// Item row GameObjects with a running upgrade timer. PopulateCommonInventoryComponent adds
	/// them, and Update ticks them and drops them when finished or destroyed.
	/// </summary>
	private List<GameObject> m_ObjectsUpgrading;

	/// <summary>
	/// Name and frame colour tables, indexed by item rarity minus one. Every reader falls back to a
	/// default colour when the index is out of range.
	/// </summary>
	private RarityFrameColors rarityColors;

	/// <summary>
	/// True while the current character has unclaimed rewards. It is set by RefreshCharacterData
	/// and cleared when claiming or selling empties the list.
	/// </summary>
	private bool m_HaveRewards = false;

	/// <summary>
	/// Buy/sell and upgrade panels found by element name in Start. SetItemDescriptionPanel and
	/// SetContextCurrentItem show or hide their buttons.
	/// </summary>
	private BuySellModule buySellInfo;

	private UpgradeModule upgradeInfo;

	/// <summary>
	/// Deferred refresh requests. Actions set these flags and LateUpdate clears them, so several
	/// changes in one frame cause a single rebuild of all handlers or of the store handler.
	/// </summary>
	private bool m_ShouldUpdateComponentHandlers = false;

	private bool m_ShouldUpdateStoreComponentHandler = false;

	/// <summary>
	/// Equipped slot handler captured by OnInvokedOwned. After the next handler refresh, LateUpdate
	/// selects that slot's only row so the panel shows the newly equipped item.
	/// </summary>
	private InventoryComponentHandler m_ICHwithItemEquipped;

	/// <summary>
	/// Asks the first LateUpdate to select row 0 of the store grid instead of showing character
	/// info. PopulateStoreRewardComponent sets it for the Rewards category.
	/// </summary>
	private bool m_SetFirstStoreElementSelected = false;

	/// <summary>
	/// True once the character info panel has been drawn. Update stops re-requesting it until
	/// SetContextCurrentItem applies a new item and clears the flag.
	/// </summary>
	private bool m_PlayerAttributesDisplayed = false;

	/// <summary>
	/// Quick-switch buttons for the current character and the next two candidates. They are looked
	/// up by element name, and Start hides the second when there is no other character or a level
	/// has just been played.
	/// </summary>
	private GameObject characterToggle;

	private GameObject characterToggle2;

	private GameObject characterToggle3;

	public PopupUIManager popupUIManager;

	/// <summary>
	/// Set when an upgrade finishes on the selected item. Update then redraws the item's panels
	/// through SetContextCurrentItem.
	/// </summary>
	private bool shouldRefreshCurrentItem = false;

	/// <summary>
	/// Large continue button. ShowFullContinueButton shows it alone, or hides it in favour of the
	/// small back button plus the empty-cache button.
	/// </summary>
	public GameObject largeBackButton;

	public GameObject smallBackButton;

	public GameObject emptyCacheButton;

	public UILabel EmptyCacheButtonText;

	/// <summary>
	/// Badge with the number of unopened supply caches. It is shown next to the empty-cache button
	/// when caches remain.
	/// </summary>
	public GameObject SupplyCacheCount;

	public GameObject m_SupplyCachePrefab;

	/// <summary>
	/// Shown while FillOutICHGameObjects rebuilds the store grid, and hidden again when the rebuild
	/// ends.
	/// </summary>
	public GameObject storeBlocker;

	/// <summary>
	/// Effect played when forging finishes. Update deactivates it once none of its child particle
	/// systems is still playing.
	/// </summary>
	public GameObject ForgingDoneVFX;

	/// <summary>
	/// Effect played when an item is sold or scrapped. Start and SellConfirmation turn it off so it
	/// can replay on the next sale.
	/// </summary>
	public GameObject SellItemForCurrencyVFX;

	public PopulateStorePopupList storeCategoryList;

	/// <summary>
	/// Static lock for the store grid coroutines. Each one polls it every 0.1 s, takes it, clears
	/// and refills the grid, then releases it, so two rebuilds never mix their rows.
	/// </summary>
	private static bool FillingOutStoreICH = false;

	/// <summary>
	/// Set by SupplyCacheOpened so AddItemsToStoreGrid waits 0.75 s between rows.
	/// FillOutICHGameObjects clears it after the rows are added.
	/// </summary>
	public static bool IsOpeningCache = false;

	/// <summary>
	/// Callbacks that other scripts register. RefreshScreenOnCharacterChange runs each of them in
	/// order after switching character.
	/// </summary>
	public static List<System.Action> inventoryScreenCharacterChangeActions = new List<System.Action>();

	/// <summary>
	/// Setup order matters here. Saved stats are copied onto the character first, the manager is
	/// initialized with that character, rewards are gathered, and only then are categories,
	/// portraits, music and attribute labels set up.
	/// </summary>
	public override void Start()
	{
		base.Start();

		// Statics survive scene reloads, so a lock left set by a coroutine stopped mid-rebuild
		// would otherwise block every store rebuild on this screen.
		FillingOutStoreICH = false;

		InventoryScreenContext.currentLevelColonSpace = LocManager.Instance.GetLocString("currentLevelColonSpace");
		InventoryScreenContext.maxPowerColonSpace = LocManager.Instance.GetLocString("maxPowerColonSpace");

		// Load Rarity Colors
		GameObject resourceContainer = (GameObject)Resources.Load("Prefabs/RarityFrameColors");
		// Without this prefab rarityColors stays null, and the row and panel builders read its
		// tables.
		if (resourceContainer != null)
		{
			rarityColors = resourceContainer.GetComponent<RarityFrameColors>();
		}

		// Disable the supply cache VFX
		if (SellItemForCurrencyVFX != null)
		{
			SellItemForCurrencyVFX.SetActive(false);
		}

		// Instantiate the player that will be displayed on this screen
		m_InventoryPlayer = GameManager.Instance.SessionData.InventoryPlayerObject;
		// The session may not have built the inventory character yet. Initializing it here and
		// reading it again guarantees the GetComponent calls below have an object.
		if (m_InventoryPlayer == null)
		{
			GameManager.Instance.SessionData.Initialize();
			m_InventoryPlayer = GameManager.Instance.SessionData.InventoryPlayerObject;
		}

		// pd holds saved account-wide data. The IPlayerData values used below belong to the
		// current character.
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		CombatData cd = m_InventoryPlayer.GetComponent<CombatData>();

		// Get the stats from the player save data
		if (IPlayerData.level > 0)
		{
			// Only positive saved level, experience and max health override the CombatData
			// defaults. A zero or negative value leaves the component as it is.
			cd.LevelSet(IPlayerData.level);
		}
		if (IPlayerData.exp > 0)
		{
			cd.m_exp = IPlayerData.exp;
		}
		if (IPlayerData.maxHealthPoints > 0)
		{
			cd.m_maxHealthPoints = IPlayerData.maxHealthPoints;
		}

		// reset any ridiculous currency values in case a hack exploited an IAP to generate a value greater than 999,999
		if (pd.pvpCurrency > 999999 || pd.premiumCurrency > 999999)
		{
			// Any balance above 999,999 in either pvp or premium currency zeroes premium, pvp and
			// loot together, and the result is saved right away.
			pd.premiumCurrency = pd.pvpCurrency = pd.loot = 0;
			GameManager.Instance.SavedData.SavePlayerData(true);
		}
		// flush hack kitties
		CarnageOnlineManager.FRSInstance.SpendResources(0, pd.premiumCurrency, 0, pd.loot, 0, pd.pvpCurrency, new WWWCallHelper.CallResponse(GameLogicFunctions.SpendCallback));

		// The singleton must exist before Initialize. This object is passed in as the callbacks,
		// and the character's saved inventory and purchases seed the manager.
		Singleton<CommonInventoryManager>.Create();

		CommonInventoryManager.Instance.Initialize(this, m_InventoryPlayer, IPlayerData.inventory, pd.playerPurchases);
		m_manager = CommonInventoryManager.Instance;

		// The combined mesh is built before positioning, so the first rendered frame shows the
		// equipped gear.
		m_InventoryPlayer.GetComponent<CharacterManager>().BuildCombinedModel();
		PositionInventoryPlayer();

		m_InventoryPlayer.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", true);

		m_ObjectsUpgrading = new List<GameObject>();

		List<Rules.GameTuningData> gameTuningDatas = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();
		// Only the first GameTuningData entry is read. A list without entries would throw here.
		m_timeReductionPerPremium = gameTuningDatas[0].gameplayData.deliverNowTimePerPremiumUnit;

		// These subscriptions happen after m_manager is assigned, and they are never removed in
		// the code shown.
		m_manager.OnItemObtained += OnItemObtainedCallback;
		m_manager.AssignICHPopulateCallback += ICHPopulateCallback;

		// Fills currentCharacterRewards and m_HaveRewards, both of which the category choice below
		// depends on.
		RefreshCharacterData();

		// Set access for the character toggle buttons
		this.characterToggle = GetElement("CharacterToggle");
		if (characterToggle != null)
		{
			CharacterToggleModule ctm = this.characterToggle.GetComponent<CharacterToggleModule>();
			ctm.SetCharacterToggleAvailable(true);
		}

		characterToggle2 = GetElement("CharacterToggle02");
		// With fewer than two saved characters there is nothing to switch to, so the second toggle
		// is hidden.
		if (GameManager.Instance.SavedData.PersistentPlayerData.characterDataDict.Count < 2)
		{
			if (characterToggle2 != null)
			{
				characterToggle2.SetActive(false);
			}
		}
		else
		{
			// Right after playing a level, quick switching and its connecting wires are hidden.
			// Otherwise the toggles reflect which other characters exist.
			if (GameManager.Instance.SessionData.levelResultsData.hasLevelStarted)
			{
				if (characterToggle2 != null)
				{
					characterToggle2.SetActive(false);
				}
				if (characterToggle3 != null)
				{
					characterToggle3.SetActive(false);
				}
				GetElement("wires").SetActive(false);
			}
			else
			{
				SetQuickSwitchIcons();
			}
		}

		// Both elements must exist, because their components are read without checks.
		buySellInfo = GetElement("buy_sell_button").GetComponent<BuySellModule>();
		upgradeInfo = GetElement("upgrade_info").GetComponent<UpgradeModule>();
		
		// Set which elements are to be displayed
		SetElementStatus(new Elements[] {});

		// Determine which category is the store
		InventoryComponentHandler ich = m_StoreGrid.GetComponent<InventoryComponentHandler>();
		// If several categories share a name, the last one wins.
		for (int i = 0; i < ich.categories.Length; i++)
		{
			if (ich.categories[i].name.Equals("Store"))
			{
				m_StoreCategory = i;
			}
			else if (ich.categories[i].name.Equals("Rewards"))
			{
				m_RewardCategory = i;
			}
		}

		// Opening straight on the Rewards category makes unclaimed loot the first thing shown.
		if (m_HaveRewards)
		{
			m_manager.SetCategory(m_RewardCategory, ich);
		}

		// Portraits are set up after the toggles are resolved, because SetupCharacterPotraits uses
		// the same toggle element names.
		SetupCharacterPotraits();

		// Success music only plays when the screen is reached from a finished level.
		if (GameManager.Instance.SessionData.levelResultsData.hasLevelStarted)
		{
			if (GameManager.Instance.SessionData.levelResultsData.isLevelCompleted)
			{
				// The thresholds stay 0 when there is no current challenge, so any score counts as
				// three skulls.
				int oneStarThreshold = 0;
				int twoStarThreshold = 0;
				int threeStarThreshold = 0;

				if (GameManager.Instance.SessionData.currentChallenge != null)
				{
					// The challenge data holds each threshold as a percentage of the best possible
					// score. A value that fails to parse leaves that threshold at 0.
					int.TryParse(GameManager.Instance.SessionData.currentChallenge.data.Get("OneStarThreshold"), out oneStarThreshold);
					int.TryParse(GameManager.Instance.SessionData.currentChallenge.data.Get("TwoStarThreshold"), out twoStarThreshold);
					int.TryParse(GameManager.Instance.SessionData.currentChallenge.data.Get("ThreeStarThreshold"), out threeStarThreshold);

					float bestPossibleMissionScore = GameManager.Instance.SessionData.BestPossibleMissionScore();

					// Percentage to points, rounded to a multiple of 5. For example, 40 percent of
					// a best score of 1234 is 493.6, 493.6 / 5 = 98.72 rounds to 99, and 99 * 5 =
					// 495 points.
					float rawMin1 = (float)oneStarThreshold * bestPossibleMissionScore * 0.01f;
					oneStarThreshold = (int)(Mathf.Round(rawMin1 / 5f) * 5f);

					float rawMin2 = (float)twoStarThreshold * bestPossibleMissionScore * 0.01f;
					twoStarThreshold = (int)(Mathf.Round(rawMin2 / 5f) * 5f);

					float rawMin3 = (float)threeStarThreshold * bestPossibleMissionScore * 0.01f;
					threeStarThreshold = (int)(Mathf.Round(rawMin3 / 5f) * 5f);
				}

				int levelScore = GameManager.Instance.SessionData.levelResultsData.levelScore;
				// The checks go from highest to lowest, so the best threshold reached picks the
				// track. A score below all three plays the fail music.
				if (levelScore >= threeStarThreshold)
				{
					this.m_rulesHandle.FireEvent("play_success_music_3skull", AudioController.Instance.gameObject);
				}
				else if (levelScore >= twoStarThreshold)
				{
					this.m_rulesHandle.FireEvent("play_success_music_2skull", AudioController.Instance.gameObject);
				}
				else if (levelScore >= oneStarThreshold)
				{
					this.m_rulesHandle.FireEvent("play_success_music_1skull", AudioController.Instance.gameObject);
				}
				else
				{
					this.m_rulesHandle.FireEvent("play_fail_music", AudioController.Instance.gameObject);
				}
			}
			else
			{
				this.m_rulesHandle.FireEvent("play_fail_music", AudioController.Instance.gameObject);
			}
		}

		// Get the list of attributes and cache their values
		List<CommonInventoryManager.Attribute> attributeList = m_manager.GetAttributes();
		// The attribute values are cached before the labels are drawn, so attributeLookup matches
		// what is displayed.
		for (int i = 0, count = attributeList.Count; i < count; i++)
		{
			ModifierType modifierTypekey = attributeList[i].type;
			float attributeLookupValue = attributeList[i].adjustedValue;
			this.attributeLookup.Add(modifierTypekey, attributeLookupValue);
		}

		PopulateAttributes(attributeList);

		// show the full continue button
		ShowFullContinueButton(true);

		// Reports this screen view to analytics.
		CarnageAnalytics.Screen(Localytics.Instance, "Character Management");
	}

	/// <summary>
	/// The inventory character lives in session data beyond this screen, so it is moved back to the
	/// origin when the screen goes away.
	/// </summary>
	private void OnDestroy()
	{
		// Nothing is touched during shutdown, when the GameManager may already be gone.
		if (!GameManager.Exists)
		{
			return;
		}
		if (GameManager.Instance.SessionData.InventoryPlayerObject != null)
		{
			GameManager.Instance.SessionData.InventoryPlayerObject.transform.position = Vector3.zero;
		}
	}

	/// <summary>
	/// Moves the character onto its stand and limits its camera to the screen area between the two
	/// anchors.
	/// </summary>
	private void PositionInventoryPlayer()
	{
		m_InventoryPlayer.transform.position = m_playerModelPosition.transform.position;
		// Screen-space y grows upward, so the top-left anchor has the larger y and the
		// bottom-right anchor the larger x.
		Vector3 vector = m_guiCamera.WorldToScreenPoint(m_screenInventoryAnchorTL.transform.position);
		Vector3 vector2 = m_guiCamera.WorldToScreenPoint(m_screenInventoryAnchorBR.transform.position);
		// Midpoint of the two anchors. For TL (100, 500) and BR (300, 200) it is (200, 350).
		Vector3 vector3 = new Vector3((vector.x + vector2.x) * 0.5f, (vector.y + vector2.y) * 0.5f, (vector.z + vector2.z) * 0.5f);
		// With those anchors, height = 500 - 200 = 300 and width = 300 - 100 = 200.
		float height = vector.y - vector2.y;
		float width = vector2.x - vector.x;
		// The centre minus half the size gives the lower-left corner, so the rectangle is x 100, y
		// 200, 200 wide and 300 high.
		Rect pixelRect = new Rect(vector3.x - 0.5f * width, vector3.y - 0.5f * height, width, height);
		m_playerModelCameraScreen.pixelRect = pixelRect;
		m_InventoryPlayer.SetActive(true);
	}

	private void OnItemObtainedCallback(CommonInventoryManager.ItemStatus item)
	{
		this.m_rulesHandle.FireEvent("item_obtained", this.gameObject);
	}

	/// <summary>
	/// Each frame this re-fits the model view, advances item timers, finishes upgrades whose time
	/// is up, updates the forging meter, applies pending panel refreshes, hides finished effects,
	/// and handles the back key.
	/// </summary>
	public void Update()
	{
		// Re-fitted every frame so the model view keeps up with anchors that move, for example
		// after a resolution change.
		PositionInventoryPlayer();

		// Update the inventory statuses so if it's transitioning into delivery status it can
		m_manager.UpdateInventoryStatuses();

		// The current status is read after the manager updates statuses, so a delivery that just
		// finished is no longer treated as InDelivery.
		CommonInventoryManager.ItemStatus currentItemStatus = m_manager.GetCurrentItemStatus();

		if (currentItemStatus != null)
		{
			// The deliver-now price is kept current for the selected in-delivery item.
			if (currentItemStatus.state == (int)CommonInventoryManager.InventoryStates.InDelivery)
			{
				// Remaining delivery time measured against local time. It is negative once the end
				// time has passed.
				TimeSpan difference = currentItemStatus.TimeEnd.Subtract(System.DateTime.Now);
				double secondsDifference = difference.TotalSeconds;

				int days;
				int hours;
				int mins;
				int seconds;
				Utilities.TimeHelper.GetTimeFormat((float)secondsDifference, out days, out hours, out mins, out seconds);
				
				StringBuilder remainingTimeText = new StringBuilder(64);
				remainingTimeText.Length = 0;
				remainingTimeText.Append(days.ToString("00"));
				remainingTimeText.Append(":");
				remainingTimeText.Append(hours.ToString("00"));
				remainingTimeText.Append(":");
				remainingTimeText.Append(mins.ToString("00"));
				
				// Deliver-now price rounds up to whole premium units. With 300 seconds per unit,
				// 3600 seconds left costs 12 and 3601 seconds costs 13.
				this.m_currentDeliverNowCost = Convert.ToInt32(Mathf.Ceil((float)(secondsDifference / this.m_timeReductionPerPremium)));
			}
		}

		bool currentInventoryComponentHandlerIsUpgrading = false;
		GameObject currentiCHUpgradingGO = null;

		// Ticks every upgrading row, notes whether the selected item is one of them, and retires
		// rows whose timer has run out.
		for (int i = 0; i < m_ObjectsUpgrading.Count; i++)
		{
			// Destroyed rows compare equal to null in Unity and are dropped from the list.
			if (m_ObjectsUpgrading[i] == null)
			{
				m_ObjectsUpgrading.RemoveAt(i);
				continue;
			}

			InventoryItemModule iim = m_ObjectsUpgrading[i].GetComponent<InventoryItemModule>();
			if (iim != null)
			{
				// Rows are named after their item, so a name match links a row to the selected
				// item for the forging meter.
				if (currentItemStatus != null && m_ObjectsUpgrading[i].name.Equals(currentItemStatus.name))
				{
					currentiCHUpgradingGO = m_ObjectsUpgrading[i];
					currentInventoryComponentHandlerIsUpgrading = true;
				}

				// UpdateUpgradingTime returns the remaining upgrade time. Zero or less means the
				// upgrade is complete.
				float remainingUpgradeTime = iim.UpdateUpgradingTime();

				if (remainingUpgradeTime <= 0)
				{
					// Ends the row's upgrade display.
					iim.SetItemUpgrading(false, DateTime.Now, DateTime.Now);
					
					// If the finished item is selected, its panels are redrawn later in this
					// Update through shouldRefreshCurrentItem.
					Rules.Wargear curItem = m_manager.GetCurrentItem();
					if (curItem != null && curItem.name.Equals(m_ObjectsUpgrading[i].name))
					{
						shouldRefreshCurrentItem = true;
					}
					m_ObjectsUpgrading.RemoveAt(i);

					// Tells onboarding that an upgrade finished.
					OnboardingManager.Instance.RunItemUpgradeFinishedEvent();
				}
			}
		}

		// The forging meter is shown only while the selected item is still upgrading, and hidden
		// in every other case.
		GameObject forgingMeter = GetElement("forgingMeter");
		if (currentInventoryComponentHandlerIsUpgrading && currentiCHUpgradingGO != null)
		{
			if (forgingMeter != null)
			{
				InventoryItemModule iim = currentiCHUpgradingGO.GetComponent<InventoryItemModule>();
				if (iim != null)
				{
					float remainingUpgradeTime = iim.UpdateUpgradingTime();

					// The completion sound plays when the selected item's time reaches zero, as
					// long as the forging effect object exists.
					if (ForgingDoneVFX != null && remainingUpgradeTime <= 0)
					{
						// Play sound effect

						this.PlaySFX("aud_ui_upgrade_v1");
					}

					// The meter stays visible only while time remains, and its fill and label both
					// come from the item row.
					forgingMeter.SetActive(remainingUpgradeTime > 0);

					ForgingModule module = forgingMeter.GetComponent<ForgingModule>();
					if (module != null)
					{
						module.SetMeterRemaining(remainingUpgradeTime);
						module.SetTimeRemaining(iim.GetTimeRemaining());
					}
				}
			}
		}
		else
		{
			if (forgingMeter != null)
			{
				forgingMeter.SetActive(false);
			}
		}

		// A pending request for character info takes priority over redrawing the current item.
		if (m_ShowPlayerAttributes)
		{
			// ItemSelected(null) ends in SetContextCurrentItem(0, null), which clears
			// m_ShowPlayerAttributes and sets m_PlayerAttributesDisplayed, so this runs only once
			// per request.
			if (!m_PlayerAttributesDisplayed)
			{
				ItemSelected(null);
			}
		}
		else if (shouldRefreshCurrentItem)
		{
			// Re-applies the manager's current selection so the panels show the item's
			// post-upgrade level.
			int currentItemIndex = m_manager.GetCurrentItemIndex();
			InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();

			SetContextCurrentItem(currentItemIndex, ich);
			shouldRefreshCurrentItem = false;
		}

		// The effect object is deactivated only after every child particle system has stopped.
		if (ForgingDoneVFX != null && ForgingDoneVFX.activeSelf)
		{
			bool areParticlesFinished = true;
			ParticleSystem[] particleArray = ForgingDoneVFX.GetComponentsInChildren<ParticleSystem>();
			for (int particleIndex = 0; particleIndex < particleArray.Length; particleIndex++)
			{
				if (particleArray[particleIndex].isPlaying)
				{
					areParticlesFinished = false;
					break;
				}
			}

			if (areParticlesFinished)
			{
				ForgingDoneVFX.SetActive(false);
			}
		}

		// The Escape key, which is also the Android back button, closes any open popups first and
		// only exits the screen when none are open.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Ignored during a scene load so the exit cannot start twice.
			if (!Application.isLoadingLevel)
			{
				if (popupUIManager != null && popupUIManager.IsThereAnActivePopup())
				{
					popupUIManager.CloseAllOpenPopups();
				}
				else
				{
					this.ExitInventoryScreen();
				}
			}
		}
	}

	/// <summary>
	/// Runs after every Update and UI callback in the frame, so the deferred refresh flags,
	/// reselections and scroll bar tidying see all state changes made that frame.
	/// </summary>
	public void LateUpdate()
	{
		// The flag is cleared before refreshing, so a handler refresh that sets it again gets one
		// more pass next frame instead of being lost.
		if (m_ShouldUpdateComponentHandlers)
		{
			m_ShouldUpdateComponentHandlers = false;
			m_manager.UpdateInventoryComponentHandlers();

			if (m_ICHwithItemEquipped != null)
			{
				List<GameObject> goList = m_ICHwithItemEquipped.GetListOfICHObjects();
				// An equipped slot holds one row. Selecting it shows the item that was just
				// equipped.
				if (goList.Count == 1)
				{
					ItemSelected(goList[0]);
				}
				m_ICHwithItemEquipped = null;
			}
		}
		
		// Rebuilds only the store handler, for example after a claim, a sale or opening a supply
		// cache.
		if (m_ShouldUpdateStoreComponentHandler)
		{
			m_ShouldUpdateStoreComponentHandler = false;
			InventoryComponentHandler storeICH = m_StoreGrid.GetComponent<InventoryComponentHandler>();
			m_manager.UpdateInventoryComponentHandler(storeICH);
		}

		// The selection is found by row name, because the claimed or upgraded item's row index in
		// the rebuilt inventory is not known in advance.
		if (!string.IsNullOrEmpty(m_InventoryItemSelected))
		{
			GameObject itemComponentHandlerGameObject = null;
			InventoryComponentHandler ich = m_InventoryGrid.GetComponent<InventoryComponentHandler>();
			if (ich != null)
			{
				List<GameObject> goList = ich.GetListOfICHObjects();
				for (int i = 0; i < goList.Count; i++)
				{
					if (goList[i].name.Equals(m_InventoryItemSelected))
					{
						itemComponentHandlerGameObject = goList[i];
						break;
					}
				}
			}
			// If no row matches yet, the pending name is still cleared and nothing is selected.
			if (itemComponentHandlerGameObject != null)
			{
				ItemSelected(itemComponentHandlerGameObject);
			}
			m_InventoryItemSelected = string.Empty;

			// Asks for another handler refresh next frame so every slot and row reflects the new
			// selection.
			m_ShouldUpdateComponentHandlers = true;
		}

		// The first selection waits until the first LateUpdate, after the handlers have filled
		// their rows.
		if (m_FirstLateUpdate)
		{
			// Coming from rewards, the first store row is selected. Otherwise the character info
			// panel is shown.
			if (m_SetFirstStoreElementSelected)
			{
				InventoryComponentHandler ich = m_StoreGrid.GetComponent<InventoryComponentHandler>();
				SetContextCurrentItem(0, ich);
				m_SetFirstStoreElementSelected = false;				
			}
			else
			{
				ShowPlayerAttributes();
			}

			m_FirstLateUpdate = false;
		}

		// When a panel's scroll value changes and reaches 1, the bar's alpha is set to 0, which
		// hides it.
		if (equippedItemDraggablePanel != null && equippedScrollBarPreviousValue != equippedItemDraggablePanel.verticalScrollBar.value)
		{
			if (equippedItemDraggablePanel.verticalScrollBar.value == 1)
			{
				equippedItemDraggablePanel.verticalScrollBar.alpha = 0;
			}

			equippedScrollBarPreviousValue = equippedItemDraggablePanel.verticalScrollBar.value;
		}

		if (selectedItemDraggablePanel != null && selectedItemScrollBarPreviousValue != selectedItemDraggablePanel.verticalScrollBar.value)
		{
			if (selectedItemDraggablePanel.verticalScrollBar.value == 1)
			{
				selectedItemDraggablePanel.verticalScrollBar.alpha = 0;
			}
			
			selectedItemScrollBarPreviousValue = selectedItemDraggablePanel.verticalScrollBar.value;
		}

		if (selectedCharacterDraggablePanel != null && selectedCharacterScrollBarPreviousValue != selectedCharacterDraggablePanel.verticalScrollBar.value)
		{
			if (selectedCharacterDraggablePanel.verticalScrollBar.value == 1)
			{
				selectedCharacterDraggablePanel.verticalScrollBar.alpha = 0;
			}
			
			selectedCharacterScrollBarPreviousValue = selectedCharacterDraggablePanel.verticalScrollBar.value;
		}

		// Restores the selection saved by the static CacheCurrentItem once another script asks for
		// it through ResetToCurrentCachedItem.
		if (m_ResetToCachedCurrentItem)
		{
			SetContextCurrentItem(m_CacheCurrentItemIndex, m_CacheCurrentItemICH);

			m_CacheCurrentItemIndex = -1;
			m_CacheCurrentItemICH = null;
			m_ResetToCachedCurrentItem = false;
		}
	}

	// Inventory manager now accessible to other scripts, need to handle this better in the near future
	public override CommonInventoryManager GetInventoryManager()
	{
		return m_manager;
	}

	/// <summary>
	/// Builds the state-to-handler table. Each InventoryStates value gets an ItemStateInfo whose
	/// OnSelected fires when an item in that state is selected and whose OnInvoked fires when it is
	/// activated. States missing here get neither.
	/// </summary>
	public override Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo> GetItemStateInfo()
	{
		Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo> retValue = new Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo>();

		// A new ItemStateInfo is made for each state, so no two states share a delegate list.
		CommonInventoryManager.ItemStateInfo stateInfo;
		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.Locked;
		stateInfo.OnSelected += OnSelectedLocked;
		retValue.Add(CommonInventoryManager.InventoryStates.Locked, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.NewlyAvailable;
		stateInfo.OnSelected += OnSelectedNewlyAvailable;
		stateInfo.OnInvoked += OnInvokedNewlyAvailable;
		retValue.Add(CommonInventoryManager.InventoryStates.NewlyAvailable, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.Purchaseable;
		stateInfo.OnSelected += OnSelectedPurchaseable;
		stateInfo.OnInvoked += OnInvokedPurchaseable;
		retValue.Add(CommonInventoryManager.InventoryStates.Purchaseable, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.InDelivery;
		stateInfo.OnSelected += OnSelectedInDelivery;
		stateInfo.OnInvoked += OnInvokedInDelivery;
		retValue.Add(CommonInventoryManager.InventoryStates.InDelivery, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.NewlyDelivered;
		stateInfo.OnSelected += OnSelectedNewlyDelivered;
		retValue.Add(CommonInventoryManager.InventoryStates.NewlyDelivered, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.Owned;
		stateInfo.OnSelected += OnSelectedOwned;
		stateInfo.OnInvoked += OnInvokedOwned;
		retValue.Add(CommonInventoryManager.InventoryStates.Owned, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.Equipped;
		stateInfo.OnSelected += OnSelectedEquipped;
		stateInfo.OnInvoked += OnInvokedEquipped;
		retValue.Add(CommonInventoryManager.InventoryStates.Equipped, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.UpgradingOwned;
		stateInfo.OnSelected += OnSelectedUpgradingOwned;
		stateInfo.OnInvoked += OnInvokedUpgradingOwned;
		retValue.Add(CommonInventoryManager.InventoryStates.UpgradingOwned, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.UpgradingEquipped;
		stateInfo.OnSelected += OnSelectedUpgradingEquipped;
		stateInfo.OnInvoked += OnInvokedUpgradingEquipped;
		retValue.Add(CommonInventoryManager.InventoryStates.UpgradingEquipped, stateInfo);

		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.Consumed;
		stateInfo.OnSelected += OnSelectedConsumedEquipped;
		stateInfo.OnInvoked += OnInvokedConsumedEquipped;
		retValue.Add(CommonInventoryManager.InventoryStates.Consumed, stateInfo);

		// Guild loot and supply cache items behave like store items and reuse the purchase
		// handlers. Locked and NewlyDelivered have no OnInvoked at all.
		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.GuildLoot;
		stateInfo.OnSelected += OnSelectedPurchaseable;
		stateInfo.OnInvoked += OnInvokedPurchaseable;
		retValue.Add(CommonInventoryManager.InventoryStates.GuildLoot, stateInfo);
		
		stateInfo = new CommonInventoryManager.ItemStateInfo();
		stateInfo.name = CommonInventoryManager.InventoryStates.SupplyCacheItem;
		stateInfo.OnSelected += OnSelectedPurchaseable;
		stateInfo.OnInvoked += OnInvokedPurchaseable;
		retValue.Add(CommonInventoryManager.InventoryStates.SupplyCacheItem, stateInfo);
		
		// A new dictionary is built on every call, and the caller owns it.
		return retValue;
	}
	
	/// <summary>
	/// Hides every element named by the Elements enum, then shows the listed ones. An empty array
	/// or null leaves all of them hidden.
	/// </summary>
	private void SetElementStatus(Elements[] elementsToShow)
	{
		// Missing elements are skipped while hiding.
		List<Elements> elementList = EnumHelper.EnumToList<Elements>();
		foreach(Elements element in elementList)
		{
			GameObject go = GetElement(element.ToString());
			if (go != null)
			{
				go.SetActive(false);
			}
		}

		// Shown elements must exist, because GetElement's result is used without a check.
		if (elementsToShow != null)
		{
			foreach(Elements element in elementsToShow)
			{
				GetElement(element.ToString()).SetActive(true);
			}
		}
	}

	/// <summary>
	/// Selecting a locked item redraws the attribute labels for the current selection.
	/// </summary>
	private void OnSelectedLocked()
	{
		PopulateAttributes(m_manager.GetAttributes());
	}

	/// <summary>
	/// Newly available items, such as rewards, behave exactly like purchaseable ones on both
	/// selection and invocation.
	/// </summary>
	private void OnSelectedNewlyAvailable()
	{
		OnSelectedPurchaseable();
	}
	
	private void OnInvokedNewlyAvailable()
	{
		OnInvokedPurchaseable();
	}

	/// <summary>
	/// Attribute labels are redrawn for the selected store item, then onboarding is told that store
	/// gear was picked.
	/// </summary>
	private void OnSelectedPurchaseable()
	{
		PopulateAttributes(m_manager.GetAttributes());

		// Tell onboarding manager that this gear has been selected
		OnboardingManager.Instance.RunPurchaseableGearSelectedEvent();
	}

	/// <summary>
	/// Buys the selected store item. It checks inventory capacity, prices the item by its level and
	/// currency type, and either completes the purchase or shows the right failure popup.
	/// </summary>
	private void OnInvokedPurchaseable()
	{
		// Capacity is measured by the owned inventory grid's current category, not by the store.
		InventoryComponentHandler inventoryComponentHandler = m_InventoryGrid.GetComponent<InventoryComponentHandler>();
		Rules.Wargear item = m_manager.GetCurrentItem();
		// A consumable can be bought with a full inventory because it is used at once instead of
		// stored.
		if ((inventoryComponentHandler.CurrentCategory().FilteredWargear.Count < IPlayerData.maxInventorySize) || (item.archetype.Equals("Consumable")))
		{
			// The cost record is a key/value list that the GameLogicFunctions helpers fill, check
			// and apply.
			Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
			int catItemIndex = m_manager.GetCurrentItemIndex();
			InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
			// The currency and level come from the status at the manager's current index in the
			// current handler's category, which for a purchase is the store row.
			GameConst.CurrencyEnum itemCostCurrencyType = (GameConst.CurrencyEnum)ich.CurrentCategory().FilteredItemStatuses[catItemIndex].currencyType;
			// The price depends on the item's level and currency type.
			int itemCost = GameLogicFunctions.GenerateItemPrice(ich.CurrentCategory().FilteredItemStatuses[catItemIndex].level, item, itemCostCurrencyType);
			GameLogicFunctions.AppendCurrencyByTypeToKeyValueData(ref kvd, itemCostCurrencyType, itemCost);

			List<GameLogicFunctions.CostFailType> failedCostAttempts;
			// CostCheck lists every currency that falls short in failedCostAttempts.
			if (GameLogicFunctions.CostCheck(kvd, out failedCostAttempts))
			{
				// CompleteThePurchase applies the cost itself, after the item has been moved into
				// the inventory.
				CompleteThePurchase(item, kvd);
				CarnageAnalytics.GearPurchased(Localytics.Instance, item, itemCostCurrencyType, itemCost);
			}
			else
			{
				// When online, the player is offered the premium-currency alternative. When
				// offline, the plain shortage popups are shown.
				if ((CarnageOnlineManager.FRSInstance.ServerConnected()) && (LandingScreenContext.IsConnectedToInternet()))
				{
					this.CannotAffordConfirmation();
				}
				else
				{
					GameLogicFunctions.ApplyCostFailPopups(failedCostAttempts);
				}
			}
		}
		else
		{
			// Inventory is at capacity and the item is not consumable.
			Rules.RulesManager.instance.GetByName<Rules.Popup>("inventoryFull", true).Execute(null, null, null);
		}
	}

	private void OnSelectedInDelivery()
	{
		PopulateAttributes(m_manager.GetAttributes());
	}

	/// <summary>
	/// Pays premium currency to finish the selected delivery at once, using the price Update last
	/// computed.
	/// </summary>
	private void OnInvokedInDelivery()
	{
		Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
		// The price is whatever Update last stored in m_currentDeliverNowCost.
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref kvd, m_currentDeliverNowCost);

		List<GameLogicFunctions.CostFailType> failedCostAttempts;
		// Success applies the cost and refreshes the player bar.
		if (GameLogicFunctions.CostCheck(kvd, out failedCostAttempts))
		{
			GameLogicFunctions.ApplyCosts(kvd);
			PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
			if (pbm != null)
			{
				pbm.RefreshPlayerStats();
			}

			// Set the end time to now
			CommonInventoryManager.ItemStatus itemStatus = m_manager.GetCurrentItemStatus();
			// Moving the end time to now makes the remaining delivery time zero.
			itemStatus.TimeEnd = DateTime.Now;

			// Records the deliver-now purchase with the first cost entry's currency key and
			// amount.
			SwrveAnalyticsWrapper.Instance.Purchase("InventoryDeliverNow", kvd[0].key, Convert.ToInt32(kvd[0].value), 1);
		}
		else
		{
			GameLogicFunctions.ApplyCostFailPopups(failedCostAttempts);
		}
	}

	/// <summary>
	/// The first selection of a delivered item turns it into a plain owned item before the owned
	/// handling runs.
	/// </summary>
	private void OnSelectedNewlyDelivered()
	{
		m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Owned);
		OnSelectedOwned();
	}

	/// <summary>
	/// Tells onboarding that an owned item was selected.
	/// </summary>
	private void OnSelectedOwned()
	{
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		int index = m_manager.GetCurrentItemIndex();
		List<GameObject> goList = ich.GetListOfICHObjects();

		// Tell onboarding manager that this gear has been selected
		OnboardingManager.Instance.RunOwnedGearSelectedEvent();
	}

	/// <summary>
	/// Equips the selected owned item. It updates boosts and the model, fires the slot's equip rule
	/// event, redraws panels, and asks LateUpdate to refresh handlers and select the item in its
	/// slot.
	/// </summary>
	private void OnInvokedOwned()
	{
		Rules.Wargear item = m_manager.GetCurrentItem();
		// The first slot entry decides which equipped handler the item goes into. An item with no
		// slots would throw here.
		string itemSlot = item.slots[0].slot;
		// Remembered so LateUpdate can select the item in its slot after the handlers refresh.
		m_ICHwithItemEquipped = m_manager.GetICHByName(itemSlot);
		m_manager.EquipCurrentItem();

		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		if (pbm != null)
		{
			pbm.RefreshBoosts();
		}

		// State changes follow the equip call, then the manager and the combined model are
		// refreshed so the character shows the new gear.
		m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Equipped);
		m_manager.RefreshCurrentItem();
		RefreshModel();

		// Rule event named after the slot, for example "inventoryEquipped_Mainhand", fired with
		// the character as source and target.
		RulesMixin rulesMixin = Rules.RulesManager.Instance().callbacks.GetRulesMixin(m_InventoryPlayer);
		rulesMixin.OnEvent("inventoryEquipped_" + itemSlot, m_InventoryPlayer, m_InventoryPlayer, null);

		PlaySFX("aud_ui_itemEquip_v1");

		OnSelectedEquipped();

		SetItemIconStates();
		m_ShouldUpdateComponentHandlers = true;

		PopulateAttributes(m_manager.GetAttributes());

		CarnageAnalytics.GearEquipped(Localytics.Instance, item, GameConst.CurrencyEnum.CURRENCY, 0);
	}

	/// <summary>
	/// Redraws attribute labels and tells onboarding that gear was equipped. OnInvokedOwned and
	/// OnInvokedUpgradingOwned also call it after equipping.
	/// </summary>
	private void OnSelectedEquipped()
	{
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		int index = m_manager.GetCurrentItemIndex();
		List<GameObject> goList = ich.GetListOfICHObjects();

		PopulateAttributes(m_manager.GetAttributes());

		// Tell onboarding manager that this gear has been selected
		OnboardingManager.Instance.RunGearEquippedEvent();
	}

	private void OnInvokedEquipped()
	{
	}

	private void OnSelectedUpgradingOwned()
	{
	}

	/// <summary>
	/// Equips an item while it is still upgrading. The state becomes UpgradingEquipped, so the
	/// timer carries on in the slot.
	/// </summary>
	private void OnInvokedUpgradingOwned()
	{
		m_manager.EquipCurrentItem();

		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		if (pbm != null)
		{
			pbm.RefreshBoosts();
		}
		
		// Models and handlers are refreshed in the same order as a normal equip.
		m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.UpgradingEquipped);
		m_manager.RefreshCurrentItem();
		RefreshModel();

		OnSelectedEquipped();

		SetItemIconStates();
		m_ShouldUpdateComponentHandlers = true;

		PopulateAttributes(m_manager.GetAttributes());
	}


	private void OnSelectedUpgradingEquipped()
	{
	}
	
	private void OnInvokedUpgradingEquipped()
	{
	}

	private void OnSelectedConsumedEquipped()
	{
	}
	
	private void OnInvokedConsumedEquipped()
	{
	}

	/// <summary>
	/// Fills one handler's categories according to the handler's name. The store, the owned
	/// inventory and each equipped slot have their own source. Any other name returns false without
	/// touching the handler.
	/// </summary>
	public override bool ProcessInventoryHandlerGameSide(InventoryComponentHandler ich)
	{
		// The handler name selects the data source.
		switch (ich.name)
		{
			case "Store":
			{
				ProcessStoreICH(ich);
				break;
			}

			// Owned inventory: every category's lists are rebuilt from the manager's owned gear.
			case "Inventory":
			{
				InventoryCategory icat;
				int i;
				// Each category is cleared and refilled. The two filtered lists stay
				// index-aligned, so status i always describes wargear i.
				for (i = 0; i < ich.categories.Length; i++)
				{
					icat = ich.categories[i];
					icat.FilteredItemStatuses.Clear();
					icat.FilteredWargear.Clear();
					int j = 0;
					// The owned list is read again for every category. An item appears in each
					// category whose state criteria include its state.
					int j_count = Singleton<CommonInventoryManager>.Instance.m_characterOwnedGear.Count;
					for (; j < j_count; j++)
					{
						CommonInventoryManager.ItemStatus stats = Singleton<CommonInventoryManager>.Instance.m_characterOwnedGear[j];
						// stateCriteriaHashInt holds the integer states a category accepts.
						if (icat.stateCriteriaHashInt.Contains(stats.state))
						{
							icat.FilteredItemStatuses.Add(stats);
							icat.FilteredWargear.Add(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(stats.name, true));
						}
					}
				}
				break;
			}

			case "Mainhand":
			{
				ProcessEquippedICH(ich, "Mainhand");
				break;
			}

			case "ArmorLower":
			{
				ProcessEquippedICH(ich, "ArmorLower");
				break;
			}

			case "Head":
			{
				ProcessEquippedICH(ich, "Head");
				break;
			}

			case "Accessory":
			{
				ProcessEquippedICH(ich, "Accessory");
				break;
			}
			
			case "Companion":
			{
				ProcessEquippedICH(ich, "Companion");
				break;
			}

			case "ArmorUpper":
			{
				ProcessEquippedICH(ich, "ArmorUpper");
				break;
			}
			
			case "Offhand":
			{
				ProcessEquippedICH(ich, "Offhand");
				break;
			}

			default:
			{
				// Unknown handler names are reported as not processed.
				return false;
			}
		}

		// Every named case above reports success.
		return true;
	}

	/// <summary>
	/// Fills each category of an equipped slot handler from the equipment currently in that slot on
	/// the inventory character.
	/// </summary>
	private void ProcessEquippedICH(InventoryComponentHandler ich, string slotName)
	{
		WargearManager wm = m_InventoryPlayer.GetComponent<WargearManager>();
		// The slot lookup must contain slotName, or the indexer throws.
		List<Rules.WargearInstance> wargearInstanceList = wm.EquipmentModule.slotLookup[slotName];

		InventoryCategory icat;
		int i;
		for (i = 0; i < ich.categories.Length; i++)
		{
			icat = ich.categories[i];
			icat.FilteredItemStatuses.Clear();
			icat.FilteredWargear.Clear();
			int j = 0;
			int j_count = wargearInstanceList.Count;
			for (; j < j_count; j++)
			{
				Rules.WargearInstance curWargearInstance = wargearInstanceList[j];

				CommonInventoryManager.ItemStatus stats = null;
				// Equipped instances are matched to their ItemStatus by wargear id.
				Singleton<CommonInventoryManager>.Instance.characterGearLookup.TryGetValue (curWargearInstance.desc.id, out stats);
				// An instance without a tracked status is skipped, so it never appears in the slot
				// display.
				if (stats != null)
				{
					// Only statuses whose state the category accepts are added, keeping both lists
					// aligned.
					if (icat.stateCriteriaHashInt.Contains((int)stats.state))
					{
						icat.FilteredItemStatuses.Add(stats);
						icat.FilteredWargear.Add(curWargearInstance.desc);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the cached status for a store entry's item name, creating it on first use. With
	/// refresh set, the cached object's fields are overwritten from the entry.
	/// </summary>
	private CommonInventoryManager.ItemStatus GetItemStatus(PlayerData.StoreItem storeItem, bool refresh = false)
	{
		// Item names are the keys, so two entries with the same name share one status object.
		if (itemStatusLookup.ContainsKey(storeItem.itemName))
		{
			// Refreshing edits the same object in place, so categories already holding it see the
			// new values.
			if (refresh)
			{
				CommonInventoryManager.ItemStatus updatedItemStatus = itemStatusLookup[storeItem.itemName];
				updatedItemStatus.name = storeItem.itemName;
				updatedItemStatus.TimeStart = System.DateTime.Now;
				updatedItemStatus.TimeEnd = System.DateTime.Now;
				updatedItemStatus.uses = -1;
				updatedItemStatus.state = (int)storeItem.itemState;
				updatedItemStatus.startLevel = storeItem.startLevel;
				updatedItemStatus.level = storeItem.itemLevel;
				updatedItemStatus.maxLevel = storeItem.maxLevel;
				updatedItemStatus.subUpgrades = storeItem.subUpgrades;
				updatedItemStatus.currencyType = storeItem.curType;
				return updatedItemStatus;
			}
			else
			{
				return itemStatusLookup[storeItem.itemName];
			}
		}

		// New statuses start and end now, which means there is no countdown, and uses is -1.
		CommonInventoryManager.ItemStatus itemStatus = new CommonInventoryManager.ItemStatus();
		itemStatus.name = storeItem.itemName;
		itemStatus.TimeStart = System.DateTime.Now;
		itemStatus.TimeEnd = System.DateTime.Now;
		itemStatus.uses = -1;
		itemStatus.state = (int)storeItem.itemState;
		itemStatus.startLevel = storeItem.startLevel;
		itemStatus.level = storeItem.itemLevel;
		itemStatus.maxLevel = storeItem.maxLevel;
		itemStatus.subUpgrades = storeItem.subUpgrades;
		itemStatus.currencyType = storeItem.curType;
		// Stored before returning, so the next call for this name returns the same object.
		itemStatusLookup[storeItem.itemName] = itemStatus;
		return itemStatus;
	}

	/// <summary>
	/// Rebuilds each store-side category from the current character's saved lists, or from pending
	/// rewards, keeping statuses and wargear index-aligned.
	/// </summary>
	private void ProcessStoreICH(InventoryComponentHandler ich)
	{
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;

		InventoryCategory icat;
		int i;

		// Categories are matched by name. Categories with other names are left empty after
		// clearing.
		for (i = 0; i < ich.categories.Length; i++)
		{
			icat = ich.categories[i];
			icat.FilteredItemStatuses.Clear();
			icat.FilteredWargear.Clear();

			// The Store, Armoury and PurchasedSupply categories each read the saved dictionary of
			// that kind, keyed by character name. A missing dictionary or key leaves the category
			// empty.
			switch (icat.name)
			{
				case "Store":
				{
					// fill up inventory component handler with pd.storeItems
					List<PlayerData.StoreItem> storeItems;
					// Store entries are filtered by the category's state criteria.
					if (pd.storeItems != null && pd.storeItems.TryGetValue(IPlayerData.characterName, out storeItems))
					{
						int j = 0;
						int j_count = storeItems.Count;
						for (; j < j_count; j++)
						{
							PlayerData.StoreItem storeItem = storeItems[j];
							CommonInventoryManager.ItemStatus stats = GetItemStatus(storeItem);
							if (icat.stateCriteriaHashInt.Contains(stats.state))
							{
								icat.FilteredItemStatuses.Add(stats);
								icat.FilteredWargear.Add(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(stats.name, true));
							}
						}
					}
					break;
				}
				// Armoury entries are filtered by the same state rule.
				case "Armoury":
				{
					// fill up inventory component handler with pd.armouryItems
					List<PlayerData.StoreItem> armouryItems;
					if (pd.armouryItems != null && pd.armouryItems.TryGetValue(IPlayerData.characterName, out armouryItems))
					{
						int k = 0;
						int k_count = armouryItems.Count;
						for (; k < k_count; k++)
						{
							PlayerData.StoreItem armouryItem = armouryItems[k];
							CommonInventoryManager.ItemStatus stats = GetItemStatus(armouryItem);
							if (icat.stateCriteriaHashInt.Contains(stats.state))
							{
								icat.FilteredItemStatuses.Add(stats);
								icat.FilteredWargear.Add(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(stats.name, true));
							}
						}
					}
					break;
				}

				// Supply cache entries go through GetItemStatus with refresh set, so the cached
				// status follows the saved entry's current state, level and currency on every
				// rebuild.
				case "PurchasedSupply":
				{
					List<PlayerData.StoreItem> supplyCacheItems;
					if (pd.supplyCacheItems != null && pd.supplyCacheItems.TryGetValue(IPlayerData.characterName, out supplyCacheItems))
					{
						int l = 0;
						int l_count = supplyCacheItems.Count;
						for (; l < l_count; l++)
						{
							PlayerData.StoreItem supplyCacheItem = supplyCacheItems[l];
							CommonInventoryManager.ItemStatus stats = GetItemStatus(supplyCacheItem, true);
							if (icat.stateCriteriaHashInt.Contains(stats.state))
							{
								icat.FilteredItemStatuses.Add(stats);
								icat.FilteredWargear.Add(Rules.RulesManager.Instance().GetByName<Rules.Wargear>(stats.name, true));
							}
						}
					}
					break;
				}
				// Every pending reward is listed. Unlike the other categories, no state filter is
				// applied.
				case "Rewards":
				{
					// fill up inventory component handler with item rewards
					if (currentCharacterRewards != null)
					{
						int m = 0;
						int m_count = currentCharacterRewards.Count;
						for (; m < m_count; m++)
						{
							PlayerData.StoreItem rewardItem = currentCharacterRewards[m];
							CommonInventoryManager.ItemStatus stats = GetItemStatus(rewardItem);
							// Rewards need to be on top the owned state from storeItems
							// so the same item in storeItems doesn't show up in the
							// rewards section.
							stats.state = (int)CommonInventoryManager.InventoryStates.NewlyAvailable;
							// The forced NewlyAvailable state also lands on any store row with the
							// same name, because both share the cached status.
							icat.FilteredItemStatuses.Add (stats);
							icat.FilteredWargear.Add (Rules.RulesManager.Instance().GetByName<Rules.Wargear>(stats.name, true));
						}
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Builds one status per available gear item, in the same order. An owned status is reused as
	/// is. Otherwise a fresh status is filled from rewards, or from the saved store, armoury and
	/// supply cache lists.
	/// </summary>
	public override List<CommonInventoryManager.ItemStatus> DetermineItemStatuses(List<Rules.Wargear> availabelGear, List<CommonInventoryManager.ItemStatus> playerOwnedGear)
	{
		List<CommonInventoryManager.ItemStatus> retValue = new List<CommonInventoryManager.ItemStatus>();

		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;

		foreach (Rules.Wargear wg in availabelGear)
		{
			// The first owned status with the same name is used.
			CommonInventoryManager.ItemStatus holdItemStatus = null;
			// Linear search through owned gear for each available item, so the cost grows with
			// both list sizes.
			foreach (CommonInventoryManager.ItemStatus status in playerOwnedGear)
			{
				if (status.name.Equals(wg.name))
				{
					holdItemStatus = status;
					break;
				}
			}
			
			// The item is not owned, so a fresh status with no countdown is built.
			if (holdItemStatus == null)
			{
				holdItemStatus = new CommonInventoryManager.ItemStatus();
				holdItemStatus.name = wg.name;
				holdItemStatus.TimeStart = System.DateTime.Now;
				holdItemStatus.TimeEnd = System.DateTime.Now;
				holdItemStatus.uses = -1;
				
				// Can't find it in the player's inventory.  Go ahead and make it a store item
				List<PlayerData.StoreItem> rewardItems = new List<PlayerData.StoreItem>();
				// Rewards are consulted only when session level results exist.
				if (GameManager.Instance.SessionData.levelResultsData != null)
				{
					rewardItems = currentCharacterRewards;
				}
				// While any rewards are pending, only the reward list is searched for every
				// unowned item, and the store, armoury and supply lists are skipped.
				if (rewardItems.Count > 0)
				{
					// If this item is a reward, lock the upgrade parameter
					foreach (PlayerData.StoreItem sitem in rewardItems)
					{
						// There is no break here, so if a name appears twice among rewards the
						// last match decides.
						if (sitem.itemName.Equals(wg.name))
						{
							holdItemStatus.state = (int)CommonInventoryManager.InventoryStates.NewlyAvailable;
							holdItemStatus.startLevel = sitem.startLevel;
							holdItemStatus.level = sitem.itemLevel;
							holdItemStatus.maxLevel = sitem.maxLevel;
							holdItemStatus.subUpgrades = sitem.subUpgrades;
							holdItemStatus.currencyType = sitem.curType;
						}
					}
				}
				else
				{
					// With no rewards, the store, armoury and supply lists are searched in that
					// order. A later match overwrites an earlier one, so an item in both store and
					// supply ends up as SupplyCacheItem.
					List<PlayerData.StoreItem> storeItems = new List<PlayerData.StoreItem>();
					// These lookups index the dictionaries directly, so storeItems, armouryItems
					// and supplyCacheItems must be non-null here.
					if (pd.storeItems.ContainsKey(IPlayerData.characterName))
					{
						storeItems = pd.storeItems[IPlayerData.characterName];
					}
					if (storeItems.Count > 0)
					{
						// Look for the specific store item
						foreach (PlayerData.StoreItem sitem in storeItems)
						{
							// A store match copies the saved state as it is.
							if (sitem.itemName.Equals(wg.name))
							{
								holdItemStatus.state = (int)sitem.itemState;
								holdItemStatus.startLevel = sitem.startLevel;
								holdItemStatus.level = sitem.itemLevel;
								holdItemStatus.maxLevel = sitem.maxLevel;
								holdItemStatus.subUpgrades = sitem.subUpgrades;
								holdItemStatus.currencyType = sitem.curType;
								break;
							}
						}
					}
					
					List<PlayerData.StoreItem> armouryItems = new List<PlayerData.StoreItem>();
					if (pd.armouryItems.ContainsKey(IPlayerData.characterName))
					{
						armouryItems = pd.armouryItems[IPlayerData.characterName];
					}
					if (armouryItems.Count > 0)
					{
						// Look for the specific store item
						foreach (PlayerData.StoreItem sitem in armouryItems)
						{
							if (sitem.itemName.Equals(wg.name))
							{
								// An armoury match always becomes GuildLoot, whatever state was
								// saved.
								holdItemStatus.state = (int)CommonInventoryManager.InventoryStates.GuildLoot;
								holdItemStatus.startLevel = sitem.startLevel;
								holdItemStatus.level = sitem.itemLevel;
								holdItemStatus.maxLevel = sitem.maxLevel;
								holdItemStatus.subUpgrades = sitem.subUpgrades;
								holdItemStatus.currencyType = sitem.curType;
								break;
							}
						}
					}
					
					
					List<PlayerData.StoreItem> supplyCacheItems = new List<PlayerData.StoreItem>();
					if (pd.supplyCacheItems.ContainsKey(IPlayerData.characterName))
					{
						supplyCacheItems = pd.supplyCacheItems[IPlayerData.characterName];
					}
					if (supplyCacheItems.Count > 0)
					{
						// Look for the specific store item
						foreach (PlayerData.StoreItem sitem in supplyCacheItems)
						{
							if (sitem.itemName.Equals(wg.name))
							{
								// A supply match becomes SupplyCacheItem unless the saved entry is
								// already Consumed.
								holdItemStatus.state = (int)CommonInventoryManager.InventoryStates.SupplyCacheItem;
								if (sitem.itemState == CommonInventoryManager.InventoryStates.Consumed)
								{
									holdItemStatus.state = (int)CommonInventoryManager.InventoryStates.Consumed;
								}
								holdItemStatus.startLevel = sitem.startLevel;
								holdItemStatus.level = sitem.itemLevel;
								holdItemStatus.maxLevel = sitem.maxLevel;
								holdItemStatus.subUpgrades = sitem.subUpgrades;
								holdItemStatus.currencyType = sitem.curType;
								break;
							}
						}
					}
				}
			}
			
			// An item found nowhere still gets a status, with the fields set above and the rest at
			// their defaults.
			retValue.Add(holdItemStatus);
		}
		
		return retValue;
	}
	
	/// <summary>
	/// Health override for the attribute list. It runs CombatData.Update first so the maximum
	/// reflects current gear before it is read.
	/// </summary>
	public float GetMaxCombatHealth(GameObject character)
	{
		CombatData cd = character.GetComponent<CombatData>();
		cd.Update();
		return cd.m_maxHealthPoints;
	}
	
	/// <summary>
	/// Builds the attributes to track from ValidModifiers, keeping their order. Health gets
	/// GetMaxCombatHealth as its override callback.
	/// </summary>
	public override List<CommonInventoryManager.Attribute> GetCharacterAttributesToManage()
	{
		List<CommonInventoryManager.Attribute> returnValue = new List<CommonInventoryManager.Attribute>();
		
		// Grab the attributes that are to be displayed for the character
		foreach (string modifierName in ValidModifiers)
		{
			// Strings that are not ModifierType members are skipped without error.
			if (System.Enum.IsDefined(typeof(ModifierType), modifierName) == true)
			{
				ModifierType enumType = ReflectionCache.Instance.StringToEnum<ModifierType>(modifierName);
				CommonInventoryManager.Attribute att = new CommonInventoryManager.Attribute();
				att.type = enumType;
				if (enumType.Equals(ModifierType.Health))
				{
					att.attributeOverrideCallback = GetMaxCombatHealth;
				}
				returnValue.Add(att);
			}
		}

		return returnValue;
	}

	public override void RefreshModel()
	{
		m_InventoryPlayer.GetComponent<CharacterManager>().BuildCombinedModel();
	}
	
	/// <summary>
	/// Picks the initial selection: the index of the last Equipped status, scanning from the end.
	/// It returns 0 if none is equipped or the list is empty.
	/// </summary>
	public override int DetermineCurrentItem(List<CommonInventoryManager.ItemStatus> items)
	{
		for (int i = (items.Count - 1); i > -1; i--)
		{
			CommonInventoryManager.ItemStatus itemStatus = items[i];
			if (itemStatus.state == (int)CommonInventoryManager.InventoryStates.Equipped)
			{
				return i;
			}
		}
		return 0;
	}

	private Color DetermineTierColourOfItem(int level)
	{
		Color retValue = Color.black;

		return retValue;
	}

	/// <summary>
	/// Item status icon refresh is forwarded to SetItemIconStates.
	/// </summary>
	public override void RefreshItemStatuses()
	{
		SetItemIconStates();
	}
	
	/// <summary>
	/// Writes each attribute's adjusted value to its label and to attributeLookup. The label turns
	/// green when the value rose from the original, red when it fell, and white otherwise.
	/// </summary>
	public override void PopulateAttributes(List<CommonInventoryManager.Attribute> attributes)
	{
		// The player bar module supplies the boost labels. This method does not check it for null.
		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		string additionalTagText = string.Empty;
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		foreach (CommonInventoryManager.Attribute att in attributes)
		{
			GameObject attributeGO = null;
			switch (att.type)
			{
				case ModifierType.Armor:
				{
					attributeGO = GetElement("ArmourValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.Health:
				{
					attributeGO = GetElement("HealthValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.MeleeDamage:
				{
					attributeGO = GetElement("MeleeValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.RangedDamage:
				{
					attributeGO = GetElement("RangedValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.HealthPackContainer:
				{
					// Boost labels live on the player bar and show the owned count before the
					// capacity.
					attributeGO = pbm.GetElement("healthBoostValue", true);
					// Boost text is "count/" followed by the value. With pd.boosts["hp"] of 2 and
					// a capacity of 3 it reads "2/3".
					additionalTagText = pd.boosts["hp"] + "/";
					break;
				}
				case ModifierType.RageContainer:
				{
					attributeGO = pbm.GetElement("enrageBoostValue", true);
					additionalTagText = pd.boosts["r"] + "/";
					break;
				}
				case ModifierType.GrenadeContainer:
				{
					attributeGO = pbm.GetElement("grenadeBoostValue", true);
					additionalTagText = pd.boosts["g"] + "/";
					break;
				}
				// No label is assigned, so the attribute is skipped below.
				case ModifierType.MeleeArmorPiercing:
				{
					// Char Stats Screen doesn't display this yet.
					break;
				}
			}
			
			// Only labels that exist update attributeLookup, so an attribute without a label keeps
			// its cached value.
			if (attributeGO != null)
			{
				UILabel lab = attributeGO.GetComponent<UILabel>();
				if (lab != null)
				{
					// The display truncates the value to int before formatting it.
					attributeLookup[att.type] = att.adjustedValue;
					lab.text = additionalTagText + Rules.RulesManager.Instance().callbacks.GetDisplayNumber((int)att.adjustedValue);

					// update the font colour of the attribute
					lab.color = Color.white;
					// Compared against the original value to show whether gear raised or lowered
					// the attribute.
					if (att.adjustedValue > att.originalValue)
					{
						lab.color = Color.green;
					}
					else if (att.originalValue > att.adjustedValue)
					{
						lab.color = Color.red;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same label mapping as PopulateAttributes, but it shows and caches the original values in
	/// white. SellItem uses it to clear the comparison colours.
	/// </summary>
	private void SetAttributesToOriginal(List<CommonInventoryManager.Attribute> attributes)
	{
		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		string additionalTagText = string.Empty;
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		foreach (CommonInventoryManager.Attribute att in attributes)
		{
			GameObject attributeGO = null;
			switch (att.type)
			{
				case ModifierType.Armor:
				{
					attributeGO = GetElement("ArmourValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.Health:
				{
					attributeGO = GetElement("HealthValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.MeleeDamage:
				{
					attributeGO = GetElement("MeleeValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.RangedDamage:
				{
					attributeGO = GetElement("RangedValue");
					additionalTagText = string.Empty;
					break;
				}
				case ModifierType.HealthPackContainer:
				{
					attributeGO = pbm.GetElement("healthBoostValue", true);
					additionalTagText = pd.boosts["hp"] + "/";
					break;
				}
				case ModifierType.RageContainer:
				{
					attributeGO = pbm.GetElement("enrageBoostValue", true);
					additionalTagText = pd.boosts["r"] + "/";
					break;
				}
				case ModifierType.GrenadeContainer:
				{
					attributeGO = pbm.GetElement("grenadeBoostValue", true);
					additionalTagText = pd.boosts["g"] + "/";
					break;
				}
				case ModifierType.MeleeArmorPiercing:
				{
					// Char Stats Screen doesn't display this yet.
					break;
				}
			}
			
			if (attributeGO != null)
			{
				UILabel lab = attributeGO.GetComponent<UILabel>();
				if (lab != null)
				{
					// attributeLookup is reset to the original value as well.
					attributeLookup[att.type] = att.originalValue;
					lab.text = additionalTagText + Rules.RulesManager.Instance().callbacks.GetDisplayNumber((int)att.originalValue);
				
					lab.color = Color.white;
				}
			}
		}
	}

	/// <summary>
	/// Sets the fill of a stat comparison bar from a change relative to the total. Only sprites
	/// named NegativeBar or PositiveBar are changed.
	/// </summary>
	private void ShowStatGraphics(Transform statGraphic, float statDiff, float totalValue)
	{
		UISprite sprite = statGraphic.gameObject.GetComponent<UISprite>();
		if (sprite != null)
		{
			// The negative bar fills only for decreases.
			if (statGraphic.name.Equals("NegativeBar"))
			{
				if (statDiff < 0)
				{
					// Both operands are negative, so the fill is positive. A change of -20 on a
					// total of 100 fills 0.2.
					sprite.fillAmount = statDiff / (-1f * totalValue);
				}
				else
				{
					sprite.fillAmount = 0f;
				}
			}
			else if (statGraphic.name.Equals("PositiveBar"))
			{
				if (statDiff > 0)
				{
					// An increase of 30 on a total of 100 fills 0.3.
					sprite.fillAmount = statDiff / totalValue;
				}
				else
				{
					sprite.fillAmount = 0f;
				}
			}
		}
	}

	/// <summary>
	/// Saves the character's gear and purchase records. Before writing, it removes statuses in the
	/// NewlyDelivered or Consumed state, which include scrapped and used items.
	/// </summary>
	public override void SavePlayerGearAndPurchases(List<CommonInventoryManager.ItemStatus> playerGear, Dictionary<string, CommonInventoryManager.Purchases> playerPurchases)
	{
		// On save, remove any gear that are rewards
		for (int i = playerGear.Count; i > 0; i--)
		{
			// Walking from the end means each Remove cannot shift an entry that has not been
			// checked yet.
			CommonInventoryManager.ItemStatus status = playerGear[i - 1];
			if (status.state == (int)CommonInventoryManager.InventoryStates.NewlyDelivered ||
				status.state == (int)CommonInventoryManager.InventoryStates.Consumed)
			{
				// Remove deletes the first equal entry.
				playerGear.Remove(status);
			}
		}
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		// The filtered list becomes the character's saved inventory. The list passed in is
		// modified as well.
		IPlayerData.inventory = playerGear;
		pd.playerPurchases = playerPurchases;

		// Writes the whole persistent player data to PersistentPlayerData.dat under the
		// persistence path.
		PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", pd);
	}

	private void AddCategoryButton(int index)
	{
	}

	/// <summary>
	/// Fills inventory grid row index with an item's name, brand, tier colour and category icon,
	/// reusing an existing child when there is one.
	/// </summary>
	private void AddItemButton(TalviNia.LocString name, TalviNia.LocString brand, Color tierColour, int categoryIcon, int index)
	{
		GameObject itemGameObject = null;
		// Reusing the child at the same index avoids instantiating a new row on every refresh.
		if (index < m_InventoryGrid.transform.GetChildCount())
		{
			itemGameObject = m_InventoryGrid.transform.GetChild(index).gameObject;
		}
		else
		{
			itemGameObject = NGUITools.AddChild(m_InventoryGrid.gameObject, m_InventoryItemPrefab);
			// A new row's button is pointed at this screen's GameObject.
			itemGameObject.GetComponent<GenericButtonCallback>().m_sceneController = this.gameObject;
		}

		itemGameObject.SetActive(true);
		InventoryItemModule icb = itemGameObject.GetComponent<InventoryItemModule>();
		icb.SetItemName(name.text);
		icb.SetBrandName(brand.text);
		// categoryIcon must be a valid index into categoryIcons.
		icb.SetCategoryIcon(categoryIcons[categoryIcon]);
		icb.SetTierColour(tierColour);
	}

	private void SetItemIconStates()
	{
	}

	private void CategorySelected(GameObject button)
	{
	}

	/// <summary>
	/// Clears the selection highlight on all seven equipped slot rows.
	/// </summary>
	public void DeselectAllEquippedItems()
	{
		InventoryItemModule iic = null;

		List<GameObject> goList = new List<GameObject>();
		goList.Add(m_MainHandGO);
		goList.Add(m_OffHandGO);
		goList.Add(m_ArmorUpperGO);
		goList.Add(m_ArmorHeadGO);
		goList.Add(m_ArmorLowerGO);
		goList.Add(m_AccessoryGO);
		goList.Add(m_CompanionGO);

		foreach (GameObject go in goList)
		{
			// Only the first item module under each slot root is cleared. A slot root must not be
			// null.
			iic = go.GetComponentInChildren<InventoryItemModule>();
			if (iic != null)
			{
				iic.SetItemSelected(false);
			}
		}
	}

	/// <summary>
	/// NGUI button hook. UIButton.current is the button that sent the event.
	/// </summary>
	public void ItemButtonSelected()
	{
		ItemSelected(UIButton.current.gameObject);
	}

	/// <summary>
	/// NGUI event trigger hook for release events. It selects the trigger's GameObject in the same
	/// way.
	/// </summary>
	public void ItemButtonOnRelease()
	{
		ItemSelected(UIEventTrigger.current.gameObject);
	}

	/// <summary>
	/// Central selection path. It finds the clicked row's handler, clears selections elsewhere,
	/// marks the clicked row, makes it the current item, and sizes the scroll bars. A null button
	/// shows character info instead.
	/// </summary>
	public void ItemSelected(GameObject button)
	{
		// Every highlight is cleared before the new row is marked, so only one item ever looks
		// selected.
		DeselectAllEquippedItems();
		// Description elements are hidden until SetContextCurrentItem shows the ones it needs.
		SetElementStatus(new Elements[] {}); // Clear the element status
		InventoryComponentHandler currentICH = m_manager.GetCurrentInventoryComponentHandler();
		List<GameObject> goList;
		int index = 0;
		int newSetIndex = -1;
		InventoryComponentHandler newICH = null;
		if (button != null)
		{
			// Store rows keep their button one level deeper than inventory rows, so the handler is
			// looked for on the grandparent first and then on the parent.
			newICH = button.transform.parent.parent.GetComponent<InventoryComponentHandler>();
			if (newICH == null)
			{
				newICH = button.transform.parent.GetComponent<InventoryComponentHandler>();
			}
		}

		// Turn off the current selections
		if ((currentICH != null) && (currentICH != newICH))
		{
			// Buy buttons and highlights are removed from the previous handler's rows when
			// selection moves to another handler.
			goList = currentICH.GetListOfICHObjects();
			foreach (GameObject go in goList)
			{
				if (go != null)
				{
					SetBuyButton(false, go);

					InventoryItemModule iic = go.GetComponent<InventoryItemModule>();
					if (iic != null)
					{
						iic.SetItemSelected(false);
					}
				}
			}
		}

		// No handler means nothing item-related to show, so index 0 with a null handler displays
		// the character info panel.
		if (newICH == null)
		{
			SetContextCurrentItem(0, null);
			return;
		}

		// Turn item just selected to active
		goList = newICH.GetListOfICHObjects();
		// index counts every row, so newSetIndex matches the handler's object order and its
		// filtered item lists.
		foreach (GameObject go in goList)
		{
			// If the inventory component handler is for the store, set the buy button for the store/rewards item description panel
			if (newICH.name.Equals("Store"))
			{
				// In the store the clicked object is a row's child, so the row is compared through
				// the button's parent.
				if (button.transform.parent.gameObject == go)
				{
					SetBuyButton(true, go);
					newSetIndex = index;
				}
				else
				{
					SetBuyButton(false, go);
				}
			}
			else
			{
				InventoryItemModule iic = go.GetComponent<InventoryItemModule>();
				
				if (iic != null)
				{
					// Other handlers' rows are the buttons themselves.
					if (button.gameObject == go)
					{
						iic.SetItemSelected(true, this);
						newSetIndex = index;
					}
					else
					{
						iic.SetItemSelected(false);
					}
				}
			}
			
			// The index advances for every row, even rows without an item module.
			index++;
		}
		
		// When the clicked object matched no row, the selection is left unchanged.
		if (newSetIndex != -1)
		{
			SetContextCurrentItem(newSetIndex, newICH);

			// Ensure that the inventory component handler is not nul before checking the category name
			if ((newICH != null) && (newICH.name.Equals("Inventory")))
			{
				// A click or release on an inventory row also checks whether it was dropped onto a
				// character equip area.
				CheckEquipInventoryItem(button);
			}
		}
		
		// Each visible panel gets a scroll bar only when its content is taller than the clipping
		// height, which is clipRange.w.
		if (selectedItemDraggablePanel.gameObject.activeSelf)
		{
			if (selectedItemDraggablePanel.bounds.size.y > selectedItemDraggablePanel.panel.clipRange.w)
			{
				selectedItemDraggablePanel.verticalScrollBar.gameObject.SetActive(true);
			}
			else
			{
				selectedItemDraggablePanel.verticalScrollBar.gameObject.SetActive(false);
			}
		}

		if (selectedCharacterDraggablePanel.gameObject.activeSelf)
		{
			if (selectedCharacterDraggablePanel.bounds.size.y > selectedCharacterDraggablePanel.panel.clipRange.w)
			{
				selectedCharacterDraggablePanel.verticalScrollBar.gameObject.SetActive(true);
			}
			else
			{
				selectedCharacterDraggablePanel.verticalScrollBar.gameObject.SetActive(false);
			}
		}

		// The equipped panel is checked whether active or not.
		if (equippedItemDraggablePanel.bounds.size.y > equippedItemDraggablePanel.panel.clipRange.w)
		{
			equippedItemDraggablePanel.verticalScrollBar.gameObject.SetActive(true);
		}
		else
		{
			equippedItemDraggablePanel.verticalScrollBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Continue button. With unclaimed rewards showing, it asks for confirmation first, and the
	/// popup's OK runs ExitInventoryScreen, which scraps them.
	/// </summary>
	public void ReturnToScreenCallback()
	{
		InventoryComponentHandler ich = m_StoreGrid.GetComponent<InventoryComponentHandler>();
		// Rewards are only considered pending when the store grid is currently on the Rewards
		// category with at least one row.
		if (ich.CurrentCategory().name.Equals("Rewards") && ich.CurrentCategory().FilteredItemStatuses.Count > 0)
		{
			// Sell all items in Rewards category
			Rules.RulesManager.instance.GetByName<Rules.Popup>("sellAllRewards", true).Execute(null, null, null);
			// ExitInventoryScreen clears popup button events first, so this handler cannot run
			// twice.
			PopupManager.Instance.okButtonClicked += ExitInventoryScreen;
		}
		else
		{
			// Tells onboarding that the continue button was pressed.
			OnboardingManager.Instance.RunInventoryScreenContinueButtonEvent();
			this.ExitInventoryScreen();
		}
	}

	/// <summary>
	/// Leaves the screen. It scraps any listed rewards for currency, clears rewards, saves, then
	/// goes to the campaign map or straight into the next onboarding level.
	/// </summary>
	public void ExitInventoryScreen()
	{
		// Popup OK handlers registered by this screen are dropped first.
		PopupManager.Instance.ClearAllButtonEvent();
		InventoryComponentHandler ich = m_StoreGrid.GetComponent<InventoryComponentHandler>();
		// Rewards are only scrapped if the store grid is showing the Rewards category at this
		// moment.
		if (ich.CurrentCategory().name.Equals("Rewards"))
		{
			// Sell all items in Rewards category
			int count = ich.CurrentCategory().FilteredItemStatuses.Count;
			// Each reward pays its sell price in its own currency type.
			for (int i = 0; i < count; i++)
			{
				Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
				int itemSellPrice = GameLogicFunctions.GenerateItemSellPrice(ich.CurrentCategory().FilteredItemStatuses[i].level, ich.CurrentCategory().FilteredWargear[i]);
				
				GameConst.CurrencyEnum sellCurrencyType = (GameConst.CurrencyEnum)ich.CurrentCategory().FilteredItemStatuses[i].currencyType;
				GameLogicFunctions.AppendCurrencyByTypeToKeyValueData(ref kvd, sellCurrencyType, itemSellPrice);
				// Each reward is credited through its own GiveCurrency call.
				GameLogicFunctions.GiveCurrency(kvd, true);
			}
		}

		// This list is the saved reward list, so clearing it also removes the rewards from the
		// save.
		currentCharacterRewards.Clear();
		// Also clears the static RulesSystemCallbacks.temporarilyAquiredWargear list.
		RulesSystemCallbacks.temporarilyAquiredWargear.Clear();

		// update the last viewed gear tier based on the current level progress
		GameManager.Instance.SavedData.PersistentPlayerData.lastViewedGearTier = GameManager.Instance.SavedData.LevelProgress();
		// Saved before the scene changes so rewards and the viewed tier persist.
		GameManager.Instance.SavedData.SavePlayerData(true);

		// this is how we track if we're skipping the campaign screen, mainly for onboarding.
		if (GameManager.Instance.SessionData.SkipCampaignMapNum <= 0)
		{
			// transition to the campaign screen if not skipping
			if (GameManager.Instance.SessionData.currentNode != null)
			{
				// Campaign progress moves to the node just played, when there is one.
				GameManager.Instance.SavedData.CampaignData.myCampaignProgress = GameManager.Instance.SessionData.currentNode.id;
			}
			// decrement for next loading of the inventory screen
			GameManager.Instance.SessionData.SkipCampaignMapNum--;

			// The count goes on decreasing on every visit, so it only turns positive again if
			// something else raises it.
			GameManager.Instance.TransitionScene("campaign_screen", false);
		}
		else
		{
			// if we are skipping the campaign screen, jump right back into the level using the next available level node.
			Rules.GameTuningData gtd = Rules.RulesManager.Instance().GetByName<Rules.GameTuningData>("GlobalTuningData", true);
			// Onboarding level node ids are listed comma-separated in tuning data, with no
			// trimming of spaces.
			string[] levelNodes = gtd.onboardTuningData.onboardingLevelNodes.Split(new char[] {','});
			// Picks the node counting down from the end. With three nodes and a skip count of 3
			// the index is 0. On the next visit the count is 2 and the index is 1.
			int levelIndex = levelNodes.Length - GameManager.Instance.SessionData.SkipCampaignMapNum;
			// decrement for next loading of the inventory screen
			GameManager.Instance.SessionData.SkipCampaignMapNum--;

			// Starts the chosen level directly and records the level start in analytics.
			Utilities.LevelHelper.StartGameWithNode(levelNodes[levelIndex]);
			CarnageAnalytics.LevelStarted(Localytics.Instance);
		}
	}

	/// <summary>
	/// Assigns the row-building callback for a handler by its name. Handlers with other names keep
	/// their current callback.
	/// </summary>
	private void ICHPopulateCallback(InventoryComponentHandler ich)
	{
		switch (ich.name)
		{
			case "Inventory":
			{
				ich.populateComponentCallback = PopulateActualInventoryComponent;
				break;
			}

			case "Store":
			{
				ich.populateComponentCallback = PopulateStoreRewardComponent;
				break;
			}

			case "Mainhand":
			{
				ich.populateComponentCallback = PopulateMainHandInventoryComponent;
				break;
			}

			case "Offhand":
			{
				ich.populateComponentCallback = PopulateOffHandInventoryComponent;
				break;
			}

			case "ArmorUpper":
			{
				ich.populateComponentCallback = PopulateArmorUpperInventoryComponent;
				break;
			}

			case "Head":
			{
				ich.populateComponentCallback = PopulateArmorHeadInventoryComponent;
				break;
			}

			case "ArmorLower":
			{
				ich.populateComponentCallback = PopulateArmorLowerInventoryComponent;
				break;
			}

			case "Companion":
			{
				ich.populateComponentCallback = PopulateCompanionInventoryComponent;
				break;
			}

			case "Accessory":
			{
				ich.populateComponentCallback = PopulateAccessoryInventoryComponent;
				break;
			}

			default:
			{
				break;
			}
		}
	}

	/// <summary>
	/// Builds one inventory grid row per filtered item, reusing existing children, then removes
	/// leftover rows and re-lays out the grid.
	/// </summary>
	public List<GameObject> PopulateActualInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		// Each row is created or reused at the same child index as its item.
		for (int i = 0; i < currentCategory.FilteredItemStatuses.Count; i++)
		{
			PopulateCommonInventoryComponent (currentCategory, m_InventoryGrid.gameObject, i, ref retValue);
		}

		// Destroy the left over game objects in the inventory component handler
		for (int i = retValue.Count; i < m_InventoryGrid.transform.childCount; i++)
		{
			// Destroy only takes effect at frame end, so childCount stays the same during the loop
			// and every row past the last item is reached.
			Destroy(m_InventoryGrid.transform.GetChild(i).gameObject);
		}

		// The grid is re-laid out after all rows are placed.
		m_InventoryGrid.Reposition();
		
		return retValue;
	}
	
	/// <summary>
	/// Store grid callback. It switches the panel header, continue label and category list for the
	/// selected category, then starts the matching coroutine. The returned list is always empty
	/// because the rows arrive later and FillOutICHGameObjects hands them to the handler.
	/// </summary>
	public List<GameObject> PopulateStoreRewardComponent(InventoryCategory currentCategory)
	{
		// Starts from the full continue button. Only the supply branch below swaps it for the
		// empty-cache pair.
		ShowFullContinueButton(true);

		StoreRewardsPanelModule module = null;
		if (m_StoreRewardPanel != null)
		{
			module = m_StoreRewardPanel.GetComponent<StoreRewardsPanelModule>();
		}

		// Nothing is added to this list. The coroutines fill the grid instead.
		List<GameObject> gamobjs = new List<GameObject>();

		SessionData.LevelResultsData levelResults = GameManager.Instance.SessionData.levelResultsData;
		// Rewards mode: reward header, no category list, and a scrap-and-continue label, because
		// leaving sells what is left.
		if (currentCategory.name.Equals("Rewards"))
		{
			// Set to select the first element in the category
			this.m_SetFirstStoreElementSelected = true;

			// Change to show the proper header
			module.SetPanelStore(false);
			module.SetPanelReward(true);

			// Hides the category list while rewards are shown.
			module.HideCategoryList();

			// Change the continue label
			GameObject continueObj = GetElement("continue_label");
			if (continueObj != null)
			{
				UILabel continueLabel = continueObj.GetComponent<UILabel>();
				if (continueLabel)
				{
					continueLabel.text = LocManager.Instance.GetLocString("scrap_continue_id").ToUpper();
				}
			}

			// Reward rows are built the same way as purchase rows.
			PopulateStoreWithPurchaseableItems(currentCategory);
		}
		else
		{
			// Change to show the proper header
			module.SetPanelStore(true);
			module.SetPanelReward(false);

			module.ActivateCategoryList();

			GameObject continueObj = GetElement("continue_label");
			if (continueObj != null)
			{
				UILabel continueLabel = continueObj.GetComponent<UILabel>();
				if (continueLabel)
				{
					continueLabel.text = LocManager.Instance.GetLocString("continue_id").ToUpper();
				}
			}

			// An unopened mission cache replaces the store rows with a trunk that the player must
			// open first.
			if (currentCategory.name.Equals("Store") && !IPlayerData.isMissionCacheOpen)
			{
				StartCoroutine(ShowMissionCacheTrunk());
			}
			else if (currentCategory.name.Equals("PurchasedSupply"))
			{
				// Purchased supply category. It shows cache contents if there are any, a new trunk
				// if caches are left, or an empty grid.
				PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
				if (currentCategory.FilteredItemStatuses.Count > 0)
				{
					// With cache contents listed, the small back button and the empty-cache button
					// take the place of the full continue button.
					ShowFullContinueButton(false);

					// The empty-cache button label depends on how many caches remain.
					if (EmptyCacheButtonText != null && SupplyCacheCount != null && pd.supplyCaches.ContainsKey(IPlayerData.characterName))
					{
						int numSupplyCaches = pd.supplyCaches[IPlayerData.characterName].Count;
						// No caches left: the button offers to buy more and the count badge is
						// hidden.
						if (numSupplyCaches == 0)
						{
							EmptyCacheButtonText.text = LocManager.Instance.GetLocString("buy_more_supply_caches_id").ToUpper();
							SupplyCacheCount.SetActive(false);
						}
						else
						{
							EmptyCacheButtonText.text = LocManager.Instance.GetLocString("open_id").ToUpper();
							SupplyCacheCount.SetActive(true);
							UILabel label = SupplyCacheCount.GetComponentInChildren<UILabel>();
							if (label != null)
							{
								label.text = numSupplyCaches.ToString();
							}
						}
					}

					// Cache contents are listed as purchase rows.
					PopulateStoreWithPurchaseableItems(currentCategory);
				}
				else
				{
					if (pd.supplyCaches.ContainsKey(IPlayerData.characterName) && pd.supplyCaches[IPlayerData.characterName].Count > 0)
					{
						// The next unopened cache is shown as a trunk.
						StartCoroutine(ShowSupplyCacheTrunk());	
					}
					else
					{
						// Nothing to show, so the grid is emptied.
						int count = m_StoreGrid.transform.childCount;
						for (int i = 0; i < count; i++)
						{
							Destroy(m_StoreGrid.transform.GetChild(i).gameObject);
						}
					}
				}
			}
			else
			{
				PopulateStoreWithPurchaseableItems(currentCategory);
			}
		}
		
		// Always empty. See the note at the top of this method.
		return gamobjs;
	}

	/// <summary>
	/// Shows the mission cache trunk as the only store grid child, once the rebuild lock is free
	/// and the old rows are gone.
	/// </summary>
	private IEnumerator ShowMissionCacheTrunk()
	{
		// Waits for any other store rebuild to finish.
		while (FillingOutStoreICH)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// Takes the store grid lock so no other rebuild runs at the same time.
		FillingOutStoreICH = true;

		int count = m_StoreGrid.transform.childCount;
		for (int i = 0; i < count; i++)
		{
			Destroy(m_StoreGrid.transform.GetChild(i).gameObject);
		}
		// Destroy is deferred, so the coroutine polls until the children are really gone before
		// adding the trunk.
		while (m_StoreGrid.transform.childCount > 0)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// The cache may have been opened while this coroutine was waiting, so the check is
		// repeated.
		if (!IPlayerData.isMissionCacheOpen)
		{

			PlaySFX("aud_ui_chestEntry_v1");

			GameObject itemEntry = NGUITools.AddChild(m_StoreGrid.gameObject.gameObject, m_SupplyCachePrefab);
			SupplyCacheModule scm = itemEntry.GetComponent<SupplyCacheModule>();
			if (scm != null)
			{
				// A new SupplyCache is built from the character's mission cache type and level,
				// and SupplyCacheOpened becomes the callback for opening it.
				SupplyCache newSupplyCache = new SupplyCache(IPlayerData.missionCacheType, IPlayerData.level, true);
				scm.VisualSupplyCacheDetails(newSupplyCache, SupplyCacheOpened, rarityColors);
			}
		}
		
		FillingOutStoreICH = false;
	}

	/// <summary>
	/// Shows the character's first unopened supply cache as a trunk after emptying the store grid.
	/// </summary>
	private IEnumerator ShowSupplyCacheTrunk()
	{
		while (FillingOutStoreICH)
		{
			yield return new WaitForSeconds(0.1f);
		}

		FillingOutStoreICH = true;

		// Destroy calls are repeated every 0.1 s until the grid is empty, since destruction waits
		// until frame end.
		while (m_StoreGrid.transform.childCount > 0)
		{
			// Destroy the left over game objects in the inventory component handler
			int childCount = m_StoreGrid.transform.childCount;
			for (int gridIndex = 0; gridIndex < childCount; gridIndex++)
			{
				Destroy(m_StoreGrid.transform.GetChild(gridIndex).gameObject);
			}
			
			yield return new WaitForSeconds(0.1f);
		}

		// Only the first cache in the list is shown. Later caches appear after this one is dealt
		// with.
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		if (pd.supplyCaches.ContainsKey(IPlayerData.characterName))
		{
			List<SupplyCache> supplyCacheList = pd.supplyCaches[IPlayerData.characterName];
			if (supplyCacheList.Count > 0)
			{
				PlaySFX("aud_ui_chestEntry_v1");

				GameObject itemEntry = NGUITools.AddChild(m_StoreGrid.gameObject.gameObject, m_SupplyCachePrefab);

				SupplyCacheModule scm = itemEntry.GetComponent<SupplyCacheModule>();

				if (scm != null)
				{
					// SupplyCacheOpened is called when the trunk is opened.
					scm.VisualSupplyCacheDetails(supplyCacheList[0], SupplyCacheOpened, rarityColors);
				}
			}
		}

		FillingOutStoreICH = false;
	}
	
	/// <summary>
	/// Starts the coroutine that rebuilds the store grid for this category.
	/// </summary>
	private void PopulateStoreWithPurchaseableItems(InventoryCategory currentCategory)
	{
		StartCoroutine(FillOutICHGameObjects(currentCategory));
	}

	/// <summary>
	/// Rebuilds the store grid. It blocks input, waits for the lock, empties the grid, adds rows,
	/// then hands the new child list to the store handler in grid order.
	/// </summary>
	private IEnumerator FillOutICHGameObjects(InventoryCategory currentCategory)
	{
		// The blocker stays on until the rows are in place.
		if (storeBlocker != null)
		{
			storeBlocker.SetActive(true);
		}

		// Waits for any other store rebuild to finish.
		while (FillingOutStoreICH)
		{
			yield return new WaitForSeconds(0.1f);
		}

		FillingOutStoreICH = true;

		// The grid is emptied completely before rows are added, so rows from the old category
		// cannot be reused.
		while (m_StoreGrid.transform.childCount > 0)
		{
			// Destroy the left over game objects in the inventory component handler
			int childCount = m_StoreGrid.transform.childCount;
			for (int gridIndex = 0; gridIndex < childCount; gridIndex++)
			{
				Destroy(m_StoreGrid.transform.GetChild(gridIndex).gameObject);
			}

			yield return new WaitForSeconds(0.1f);
		}

		InventoryComponentHandler storeICH = m_StoreGrid.GetComponent<InventoryComponentHandler>();
		if (storeICH != null)
		{
			// The handler's old object list is dropped before the new rows are added.
			storeICH.ClearGameObjects();
		}

		// Waits until the rows are added, which with IsOpeningCache set happens one row per 0.75
		// s.
		yield return StartCoroutine(AddItemsToStoreGrid(currentCategory));

		// Cache opening is over once its rows are in, so later rebuilds add rows without a delay.
		IsOpeningCache = false;

		m_StoreGrid.Reposition();

		// Repopulate the list of game objects in the store inventory component handler
		List<GameObject> ichGameObjects = new List<GameObject>();
		// Handler objects follow child order, so index i in the handler matches the category's
		// filtered item i.
		for (int i = 0; i < m_StoreGrid.transform.childCount; i++)
		{
			ichGameObjects.Add(m_StoreGrid.transform.GetChild(i).gameObject);
		}
		storeICH.UpdateGameObjects(ichGameObjects);

		if (storeBlocker != null)
		{
			storeBlocker.SetActive(false);
		}

		// Releases the lock for the next queued rebuild.
		FillingOutStoreICH = false;
	}

	/// <summary>
	/// Adds or reuses one store row per filtered item. Each row gets its name, rarity colours, icon
	/// and, outside Rewards, its price.
	/// </summary>
	private IEnumerator AddItemsToStoreGrid(InventoryCategory currentCategory)
	{
		// A sound plays for each row added.
		for (int filteredInventoryIndex = 0; filteredInventoryIndex < currentCategory.FilteredItemStatuses.Count; filteredInventoryIndex++)
		{
			PlaySFX("aud_ui_item1_v1");

			GameObject itemEntry = null;

			// Reuses an existing child at this index when there is one.
			if (m_StoreGrid.gameObject.transform.childCount > filteredInventoryIndex)
			{
				itemEntry = m_StoreGrid.gameObject.transform.GetChild(filteredInventoryIndex).gameObject;
			}
			else
			{
				itemEntry = NGUITools.AddChild(m_StoreGrid.gameObject.gameObject, m_StoreItemPrefab);
			}

			// Rows are named "index_itemName", for example "2_" plus the item name. IsRewardItem
			// strips everything up to the first underscore to recover the item name.
			itemEntry.name = filteredInventoryIndex + "_" + currentCategory.FilteredItemStatuses[filteredInventoryIndex].name;
			StoreRewardItemModule srim = itemEntry.GetComponent<StoreRewardItemModule>();
			if (srim != null)
			{
				srim.SetItemButtonGameObject(this);
				int itemPrice = 0;

				if (currentCategory.FilteredWargear.Count > filteredInventoryIndex)
				{
					// Rarity is 1-based in data and 0-based in the colour tables. A rarity of 0 or
					// one past the table keeps black text.
					int currentRarity = currentCategory.FilteredWargear[filteredInventoryIndex].rarity - 1;
					Color itemNameColor = Color.black;
					// The colour is only taken from the table when the index is inside it.
					if ((rarityColors.nameColorEntries.Length > currentRarity) && (currentRarity >= 0))
					{
						itemNameColor = rarityColors.nameColorEntries[currentRarity].color;
					}

					// The name is shown in its localized form.
					string itemName = LocManager.Instance.GetLocString(currentCategory.FilteredWargear[filteredInventoryIndex].locName.id);
					srim.SetItemName(itemName, itemNameColor);

					if (!string.IsNullOrEmpty(currentCategory.FilteredWargear[filteredInventoryIndex].icon))
					{
						// Store icons use the "iconS_" sprite prefix followed by the item's icon
						// name.
						string iconName = "iconS_" + currentCategory.FilteredWargear[filteredInventoryIndex].icon;
						int rarity = currentCategory.FilteredWargear[filteredInventoryIndex].rarity - 1;
						Color rarityColour = Color.white;
						if ((rarityColors.frameColorEntries.Length > rarity) && (rarity >= 0))
						{
							rarityColour = rarityColors.frameColorEntries[rarity].color;
						}
						srim.SetInventoryIcon(iconName, rarity, rarityColour);
					}

					// Reward rows show no price, so itemPrice stays 0 for them.
					if (!currentCategory.name.Equals("Rewards"))
					{
						GameConst.CurrencyEnum currencyType = (GameConst.CurrencyEnum)currentCategory.FilteredItemStatuses[filteredInventoryIndex].currencyType;
						int currentItemPrice = GameLogicFunctions.GenerateItemPrice(currentCategory.FilteredItemStatuses[filteredInventoryIndex].level, currentCategory.FilteredWargear[filteredInventoryIndex], currencyType);
						string currentPriceString = currentItemPrice.ToString();
						// A zero price is shown as free with an empty price label.
						if (currentItemPrice == 0)
						{
							currencyType = GameConst.CurrencyEnum.FREE;
							currentPriceString = string.Empty;
						}
					
						SetBuyValue(itemEntry, currentPriceString, currencyType);

						itemPrice = currentItemPrice;
					}

					SetNewIndicator(itemEntry);
				}

				// The row effect is switched on for any item that costs nothing, which includes
				// every reward row.
				srim.SetVFXOn(itemPrice == 0);
			}
			
			m_StoreGrid.Reposition();

			// Opening a cache reveals its rows one at a time.
			if (IsOpeningCache)
			{
				yield return new WaitForSeconds(0.75f);
			}
		}
	}

	/// <summary>
	/// Each equipped slot shows at most one item, so only index 0 is populated. The other slot
	/// callbacks below do the same for their own slot roots.
	/// </summary>
	public List<GameObject> PopulateMainHandInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_MainHandGO, 0, ref retValue);

		return retValue;
	}
	
	public List<GameObject> PopulateOffHandInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_OffHandGO, 0, ref retValue);

		return retValue;
	}

	public List<GameObject> PopulateArmorUpperInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_ArmorUpperGO, 0, ref retValue);
		
		return retValue;
	}
	
	public List<GameObject> PopulateArmorHeadInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_ArmorHeadGO, 0, ref retValue);
		
		return retValue;
	}

	public List<GameObject> PopulateArmorLowerInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_ArmorLowerGO, 0, ref retValue);
		
		return retValue;
	}

	public List<GameObject> PopulateAccessoryInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_AccessoryGO, 0, ref retValue);

		return retValue;
	}

	public List<GameObject> PopulateCompanionInventoryComponent(InventoryCategory currentCategory)
	{
		List<GameObject> retValue = new List<GameObject>();

		PopulateCommonInventoryComponent (currentCategory, m_CompanionGO, 0, ref retValue);

		return retValue;
	}

	/// <summary>
	/// Fills row itemIndex under ichGameObject with the category's item, or marks it empty. It also
	/// tracks the row's upgrade timer and always appends the row to goList and activates it.
	/// </summary>
	public void PopulateCommonInventoryComponent(InventoryCategory currentCategory, GameObject ichGameObject, int itemIndex, ref List<GameObject> goList)
	{
		GameObject go = null;
		// Reuses the child at itemIndex, or instantiates the inventory row prefab.
		if (ichGameObject.transform.childCount > itemIndex)
		{
			go = ichGameObject.transform.GetChild(itemIndex).gameObject;
		}
		else
		{
			go = NGUITools.AddChild(ichGameObject.gameObject, m_InventoryItemPrefab);
		}

		// Inventory rows are made draggable onto the character: the drag component is turned off
		// and the rules buttons switch to pick-up and drop.
		if (currentCategory.name.Equals("Inventory"))
		{
			// If we are populating the inventory then ensure that the item containers cannot be dragged around for an original display
			UIDragObject uido = go.GetComponent<UIDragObject>();
			// The drag component is only turned off when the row has one.
			if (uido != null)
			{
				uido.enabled = false;
			}

			// Change the RulesButtons to OnRelease for equipment drop onto character container wargear panel target
			RulesButton[] rbArray = go.GetComponents<RulesButton>();
			// A rules button that fires on release becomes the drop action. Every other button is
			// changed to fire on press as the pick-up action.
			for (int counter = 0; counter < rbArray.Length; counter++)
			{
				// Release buttons keep their trigger and only change action.
				if (rbArray[counter].trigger == RulesButton.Trigger.OnRelease)
				{
					rbArray[counter].rulesObjectName = "buttonTypeDrop";
					rbArray[counter].SetRulesObjectName("buttonTypeDrop");
				}
				else
				{
					// The trigger itself changes here, not just the rules name.
					rbArray[counter].trigger = RulesButton.Trigger.OnPress;
					rbArray[counter].rulesObjectName = "buttonTypePickUp";
					rbArray[counter].SetRulesObjectName("buttonTypePickUp");
				}
			}
		}
		
		// Only rows with an item module get data and timer tracking.
		InventoryItemModule iim = go.GetComponent<InventoryItemModule>();
		if (iim != null)
		{
			iim.SetItemButtonGameObject(this);
			iim.SetItemEquipTarget(this.gameObject);
			// An index past the category's items leaves the row marked empty.
			if (currentCategory.FilteredWargear.Count > itemIndex)
			{
				go.name = currentCategory.FilteredItemStatuses[itemIndex].name;
				// Slot rows, which are neither store nor inventory rows, show the equipped marker.
				if (!currentCategory.name.Equals("Store") && !currentCategory.name.Equals("Inventory"))
				{
					iim.SetItemEquipped(true);
				}

				// Items without an icon show their localized name instead.
				if (string.IsNullOrEmpty(currentCategory.FilteredWargear[itemIndex].icon))
				{
					iim.SetItemName(LocManager.Instance.GetLocString(currentCategory.FilteredWargear[itemIndex].locName.id));
				}
				else
				{
						string iconName = "iconS_" + currentCategory.FilteredWargear[itemIndex].icon;
						int rarity = currentCategory.FilteredWargear[itemIndex].rarity - 1;
						Color rarityColour = Color.white;
						if ((rarityColors.frameColorEntries.Length > rarity) && (rarity >= 0))
						{
							rarityColour = rarityColors.frameColorEntries[rarity].color;
						}
						iim.SetInventoryIcon(iconName, rarity, rarityColour);
				}

				// A positive time until TimeEnd means the item is still upgrading.
				TimeSpan difference = currentCategory.FilteredItemStatuses[itemIndex].TimeEnd.Subtract(System.DateTime.Now);
				double seconds = difference.TotalSeconds;
				// The row is tracked so Update can tick it and finish the upgrade.
				if (seconds > 0)
				{
					// A row already in the list is not added twice.
					if (!m_ObjectsUpgrading.Contains(go))
					{
						m_ObjectsUpgrading.Add(go);
					}
					iim.SetItemUpgrading(true, currentCategory.FilteredItemStatuses[itemIndex].TimeStart,
					                     currentCategory.FilteredItemStatuses[itemIndex].TimeEnd);
				}
				else
				{
					// The upgrade is over or never started.
					iim.SetItemUpgrading(false, DateTime.Now, DateTime.Now);

					// A row that was still tracked has just finished between rebuilds. It is
					// handled here as Update would handle it.
					if (m_ObjectsUpgrading.Contains(go))
					{
						int indexOfgo = m_ObjectsUpgrading.IndexOf(go);

						Rules.Wargear curItem = m_manager.GetCurrentItem();
						// For the selected item, this queues a panel redraw, notifies onboarding
						// and hides the forging meter.
						if (curItem != null && curItem.name.Equals(m_ObjectsUpgrading[indexOfgo].name))
						{
							shouldRefreshCurrentItem = true;

							OnboardingManager.Instance.RunItemUpgradeFinishedEvent();

							GameObject forgingMeter = GetElement("forgingMeter");
							if (forgingMeter != null)
							{
								forgingMeter.SetActive(false);
							}
						}

						// The row is no longer tracked as upgrading.
						m_ObjectsUpgrading.Remove(go);
					}
				}
			}
			else
			{
				// The slot has no item, so the row is shown as an empty slot.
				iim.SetItemEmpty(true);
			}
		}
		
		// The row is returned and activated whether or not it holds an item.
		goList.Add(go);
		go.SetActive(true);
	}

	/// <summary>
	/// Makes item `item` in `ich` the current selection and draws the matching panels: item
	/// comparison for gear, a rules description for consumables, or character info when there is no
	/// item.
	/// </summary>
	public void SetContextCurrentItem(int item, InventoryComponentHandler ich)
	{
		Rules.Wargear curItem = null;
		// A negative index skips the manager update and leaves the request flags alone, so
		// CharacterSwitch can pass -1 to show character info without changing the selection.
		if (item >= 0)
		{
			// The manager is told about the new selection.
			m_manager.SetCurrentItem(item, ich);

			// The wargear is read only when the index is inside the category, so an index past the
			// end or a null handler falls through to character info.
			if ((ich != null) &&
			    (ich.CurrentCategory() != null) &&
			    (ich.CurrentCategory().FilteredItemStatuses.Count > item))
			{
				curItem = ich.CurrentCategory().FilteredWargear[item];
			}

			// Applying an item cancels any pending request to show character info.
			m_ShowPlayerAttributes = false;
			m_PlayerAttributesDisplayed = false;
		}
		
		// Gear that is not consumable gets the comparison view.
		if ((curItem != null) && (!curItem.archetype.Equals("Consumable")))
		{
			selectedItemDraggablePanel.gameObject.SetActive(true);
			selectedCharacterDraggablePanel.gameObject.SetActive(false);
			m_CharacterInfo.gameObject.SetActive(true);

			// These elements must exist, because SetElementStatus shows them without a null check.
			SetElementStatus(new Elements[] {
													Elements.equipped_item_name,
													Elements.equipped_item_max_level,
													Elements.equipped_label,
													Elements.item_name,
													Elements.item_max_level,
													Elements.item_current_level,
													Elements.max_level_label,
													Elements.item_slotType,
													Elements.description_item_icon,
													Elements.description_item_icon_background,
													Elements.PanelBackground_rarity_color,
													Elements.PanelBackground_rarity_color2
			});
			
			// By default the selected item is compared with itself.
			InventoryComponentHandler ichToUse = ich;
			int indexToUse = item;
			// Inventory and store items are compared with what is equipped in their first slot,
			// which is the one row of that slot's handler.
			if (ich.name.Equals("Inventory") || ich.name.Equals("Store"))
			{
				string itemSlot = ich.CurrentCategory().FilteredWargear[item].slots[0].slot;
				
				ichToUse = m_manager.GetICHByName(itemSlot);
				indexToUse = 0;
			}

			// A slot name with no handler skips both panels.
			if (ichToUse != null)
			{
				// This check is here to make sure we aren't showing claim/buy/continue on the supply cache
				bool supplyCacheShowing = false;
				// A lone child with a SupplyCacheModule means the store grid is showing a trunk,
				// not items.
				if (m_StoreGrid.transform.childCount == 1)
				{
					GameObject supplyCacheGO = m_StoreGrid.transform.GetChild(0).gameObject;
					if (supplyCacheGO != null)
					{
						SupplyCacheModule sgc = supplyCacheGO.GetComponent<SupplyCacheModule>();
						if (sgc != null)
						{
							supplyCacheShowing = true;
						}
					}
				}
				
				// While a trunk is showing, the store item panels are skipped in favour of
				// character info.
				if ((ich.name.Equals("Store")) && (supplyCacheShowing))
				{
					// By pass setting the equipped item panel
					// By pass setting the item description panel
					ShowPlayerAttributes();
				}
				else
				{
					// Set the attribute descriptions; the Equipped panel shows what the slot holds, and hides if it holds nothing
					bool slotHoldsItem = ichToUse.CurrentCategory().FilteredWargear.Count > indexToUse;
					// The equipped panel is shown only when the slot actually holds something.
					m_CharacterInfo.gameObject.SetActive(slotHoldsItem);
					if (slotHoldsItem)
						SetEquippedItemPanel(ichToUse, indexToUse);
					// The description panel always shows the selected item itself.
					SetItemDescriptionPanel(ich, item);
				}
			}
		}
		else if ((curItem != null) && (curItem.archetype.Equals("Consumable")))
		{
			// Consumables use the character panel to list their rules text.
			selectedItemDraggablePanel.gameObject.SetActive(false);
			selectedCharacterDraggablePanel.gameObject.SetActive(true);
			m_CharacterInfo.gameObject.SetActive(false);

			// This is a consumable, get the character's wargear options
			PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
			// Character object looked up by the saved current character name.
			Rules.Object charObj = Rules.RulesManager.instance.GetByName<Rules.Object>(pd.currentCharacterName, true);
			
			// The title shows the consumable's localized name in capitals.
			SetText("character_name", LocManager.Instance.GetLocString(curItem.locName.id).ToUpper());
			
			// The character panel's attribute grid is reused for the consumable's lines.
			GameObject go = GetElement("character_attributes_grid");
			int goCounter = 0;
			
			// The character icon is hidden for consumables.
			GameObject goIcon = GetElement("character_icon");
			goIcon.SetActive(false);

			// do manual for the level and max power because we don't want to show a delta
			AddAttributeStringToGrid(go, goCounter, string.Empty, string.Empty);
			// Two blank lines hold the first two grid positions, where the character view puts
			// level and power.
			goCounter++;
			AddAttributeStringToGrid(go, goCounter, string.Empty, string.Empty);
			goCounter++;
			
			// Rules text evaluated for the character at its current level.
			List<string> ruleDescList = curItem.GetRulesLocDescriptions(m_InventoryPlayer.gameObject, IPlayerData.level);
			for (int i = 0; i < ruleDescList.Count; i++)
			{
				bool firstLine = true;
				// Each description is split into segments of up to 32 characters. Only the first
				// segment of each gets a bullet.
				List<string> descSegments = StringParseHelper.Truncate(ruleDescList[i], 32);
				for (int j = 0, count = descSegments.Count; j < count; j++)
				{
					string descSegment = descSegments[j];
					// Continuation segments are added without a bullet.
					if (firstLine)
					{
						descSegment = "• " + descSegment;
						firstLine = false;
					}
					AddAttributeStringToGrid(go, goCounter, descSegment, string.Empty);
					goCounter++;
				}
			}

			// Removes grid rows left over from a longer previous listing. Because Destroy waits
			// until frame end, the loop reaches every extra row.
			for (int i = goCounter; i < go.transform.childCount; i++)
			{
				Destroy(go.transform.GetChild(i).gameObject);
			}
			
			// All panels scroll back to the top after their contents change.
			equippedItemDraggablePanel.ResetPosition();
			go.GetComponent<UIGrid>().Reposition();

			selectedItemDraggablePanel.ResetPosition();
			selectedCharacterDraggablePanel.ResetPosition();

			// Consumables cannot be sold or upgraded from here.
			buySellInfo.HideBuySellButton();

			upgradeInfo.HideUpgradeButton();

			m_PlayerAttributesDisplayed = true;
		}
		else
		{
			// Character info: the current character's name, icon and rules descriptions.
			selectedItemDraggablePanel.gameObject.SetActive(false);
			selectedCharacterDraggablePanel.gameObject.SetActive(true);
			m_CharacterInfo.gameObject.SetActive(false);

			// No item selected, show the current character's info
			PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
			// The character is looked up both as wargear, for its name and icon, and as an object,
			// for its rules.
			Rules.Wargear curCharWargear = Rules.RulesManager.instance.GetByName<Rules.Wargear>(pd.currentCharacterName, true);
			Rules.Object curCharObj = Rules.RulesManager.instance.GetByName<Rules.Object>(pd.currentCharacterName, true);

			// The title shows the character's localized name in capitals.
			SetText("character_name", LocManager.Instance.GetLocString(curCharWargear.locName.id).ToUpper());
			
			GameObject go = GetElement("character_attributes_grid");
			int goCounter = 0;
			
			GameObject goIcon = GetElement("character_icon");
			goIcon.SetActive(true);
			// The icon sprite is the wargear's icon name.
			goIcon.GetComponent<UISprite>().spriteName = curCharWargear.icon;

			// changed to start at 1 to be user friendly to the character level #
			int displayLevel = IPlayerData.level + 1 - 6;
			// The formatted power number is not placed in the grid here.
			string maxPowerPrettyPrint = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(displayLevel);

			// Rules text evaluated against the character model.
			List<string> ruleDescList = curCharObj.GetRulesLocDescriptions(m_InventoryPlayer.gameObject);
			for (int i = 0; i < ruleDescList.Count; i++)
			{
				bool firstLine = true;
				List<string> descSegments = StringParseHelper.Truncate(ruleDescList[i], 32);
				for (int j = 0, count = descSegments.Count; j < count; j++)
				{
					string descSegment = descSegments[j];
					if (firstLine)
					{
						descSegment = "• " + descSegment;
						firstLine = false;
					}
					AddAttributeStringToGrid(go, goCounter, descSegment, string.Empty);
					goCounter++;
				}
			}

			// Leftover rows are removed in the same way as above.
			for (int i = goCounter; i < go.transform.childCount; i++)
			{
				Destroy(go.transform.GetChild(i).gameObject);
			}
			
			equippedItemDraggablePanel.ResetPosition();
			go.GetComponent<UIGrid>().Reposition();

			selectedItemDraggablePanel.ResetPosition();
			selectedCharacterDraggablePanel.ResetPosition();

			buySellInfo.HideBuySellButton();

			upgradeInfo.HideUpgradeButton();

			m_PlayerAttributesDisplayed = true;

			  // The scroll bar appears only when the content is taller than the clip height.
			  if (selectedCharacterDraggablePanel.bounds.size.y > selectedCharacterDraggablePanel.panel.clipRange.w)
                {
                        selectedCharacterDraggablePanel.verticalScrollBar.gameObject.SetActive(true);
                }
                else
                {
                        selectedCharacterDraggablePanel.verticalScrollBar.gameObject.SetActive(false);
                }
		}
	}

	/// <summary>
	/// Writes one line into a description grid at index, reusing the child there or adding a new
	/// attribute row.
	/// </summary>
	public void AddAttributeStringToGrid(GameObject grid, int index, string title, string value)
	{
		GameObject go = null;
		// Children are reused by position, so callers must write lines in order and then trim the
		// leftovers.
		if (grid.transform.childCount > index)
		{
			go = grid.transform.GetChild(index).gameObject;
		}
		else
		{
			go = NGUITools.AddChild(grid, m_ItemAttribute);
		}
		
		ItemAttributeModule iam = go.GetComponent<ItemAttributeModule>();
		if (iam != null)
		{
			iam.SetAttributes(title, value);
		}
	}

	/// <summary>
	/// Fills the equipped item panel from row index of a slot handler: coloured name, maximum
	/// display level, and rules lines at maximum level.
	/// </summary>
	public void SetEquippedItemPanel(InventoryComponentHandler ich, int index)
	{
		// The category holds parallel status and wargear lists, and index reads both.
		InventoryCategory cat = ich.CurrentCategory();	
		SetText("equipped_item_name", LocManager.Instance.GetLocString(cat.FilteredWargear[index].locName.id));
		GameObject goName = GetElement("equipped_item_name");

		// The name's overflow check does not change the output.
		bool isOverNameLimit = false;
		UILabel itemName = goName.GetComponent<UILabel>();
		if (itemName.relativeSize.y > 1)
		{
			isOverNameLimit = true;
		}

		// Rarity minus one indexes the colour table. An out-of-range value keeps the label's
		// current colour.
		int equippedRarity = ich.CurrentCategory().FilteredWargear[index].rarity - 1;
		if (goName != null)
		{
			UILabel lab = goName.GetComponent<UILabel>();
			if ((lab != null) && ((rarityColors.nameColorEntries.Length > equippedRarity) && (equippedRarity >= 0)))
			{
				lab.color = rarityColors.nameColorEntries[equippedRarity].color;
			}
		}
				
		// Display levels add 1 and subtract 6 from stored levels. A stored maximum of 10 shows as
		// 5, and a stored level of 6 shows as 1.
		int displayMaxLevel = ich.CurrentCategory().FilteredItemStatuses[index].maxLevel + 1 - 6;
		int displayCurrLevel = ich.CurrentCategory().FilteredItemStatuses[index].level + 1 - 6;
		// Only the maximum level is shown for the equipped item.
		SetText("equipped_item_max_level", Rules.RulesManager.Instance().callbacks.GetDisplayNumber(displayMaxLevel));

		// Grid that receives the equipped item's rules lines.
		GameObject go = GetElement("equipped_item_attributes_grid");
		int goCounter = 0;
		if (go != null)
		{			
			// The current level is capped at the maximum.
			int currLevel = ich.CurrentCategory().FilteredItemStatuses[index].level + 1 - 6;
			int maxLevel = ich.CurrentCategory().FilteredItemStatuses[index].maxLevel + 1 - 6;
			// Never shows a current level above the maximum.
			currLevel = Math.Min(currLevel, maxLevel);
			
			WargearManager wm = m_InventoryPlayer.GetComponent<WargearManager>();
			Rules.WargearInstance equippedWargearInstance = wm.EquipmentModule.GetEquipmentByName(ich.CurrentCategory().FilteredWargear[index].name);
			// The rules text is evaluated at the item's maximum level.
			List<string> ruleDescList = ich.CurrentCategory().FilteredWargear[index].GetRulesLocDescriptions(m_InventoryPlayer.gameObject, ich.CurrentCategory().FilteredItemStatuses[index].maxLevel);
			for (int i = 0; i < ruleDescList.Count; i++)
			{
				bool firstLine = true;
				List<string> descSegments = StringParseHelper.Truncate(ruleDescList[i], 32);
				for (int j = 0, count = descSegments.Count; j < count; j++)
				{
					string descSegment = descSegments[j];
					if (firstLine)
					{
						descSegment = "• " + descSegment;
						firstLine = false;
					}
					AddAttributeStringToGrid(go, goCounter, descSegment, string.Empty);
					goCounter++;
				}
			}
		}
		
		// Rows beyond the written lines are removed. Destroy is deferred, so childCount is stable
		// during the loop.
		for (int i = goCounter; i < go.transform.childCount; i++)
		{
			Destroy(go.transform.GetChild(i).gameObject);
		}
		
		// The grid is re-laid out and the panel scrolled to the top after its rows change.
		go.GetComponent<UIGrid>().Reposition();

		equippedItemDraggablePanel.ResetPosition();
	}
	
	/// <summary>
	/// Fills the selected item panel: name, levels, rarity and slot text, icon and frame colours,
	/// rules lines, sell price and upgrade controls, each chosen by the handler name and the item's
	/// state.
	/// </summary>
	public void SetItemDescriptionPanel(InventoryComponentHandler ich, int index)
	{
		// Only the name's overflow size is computed from this label.
		SetText("item_name", LocManager.Instance.GetLocString(ich.CurrentCategory().FilteredWargear[index].locName.id));
		GameObject goName = GetElement("item_name");
		float itemSize = 1f;
		UILabel itemName = goName.GetComponent<UILabel>();
		if (itemName.relativeSize.y > 1)
		{
			itemSize = itemName.relativeSize.y;
		}

		// set name font color
		int itemRarity = ich.CurrentCategory().FilteredWargear[index].rarity - 1;
		// The name colour comes from the table, falling back to white.
		Color nameColour = Color.white;
		if ((rarityColors.nameColorEntries.Length > itemRarity) && (itemRarity >= 0))
		{
			nameColour = rarityColors.nameColorEntries[itemRarity].color;
		}
		if (goName != null)
		{
			UILabel lab = goName.GetComponent<UILabel>();
			if (lab != null)
			{
				lab.color = nameColour;
			}
		}
		
		// Stored levels shown with +1-6, so a level 8 of maximum 10 reads "3" and "/5".
		int displayMaxLevel = ich.CurrentCategory().FilteredItemStatuses[index].maxLevel + 1 - 6;
		int displayCurrLevel = ich.CurrentCategory().FilteredItemStatuses[index].level + 1 - 6;
		// The maximum is prefixed with a slash.
		SetText("item_max_level", "/" + Rules.RulesManager.Instance().callbacks.GetDisplayNumber(displayMaxLevel));
		// The current level is shown beside it.
		SetText("item_current_level", Rules.RulesManager.Instance().callbacks.GetDisplayNumber(displayCurrLevel));
		
		// setup the item slot type description
		string rarityText = GetRarityLevelText(itemRarity);
		// Slot text is "<rarity> - <slot name>" plus " - <archetype>". The slot name is the
		// localized "<slot>_id" key of the item's first slot.
		rarityText += " - " + LocManager.Instance.GetLocString(ich.CurrentCategory().FilteredWargear[index].slots[0].slot + "_id");
		string wargearText = LocManager.Instance.GetLocString(ich.CurrentCategory().FilteredWargear[index].archetype);
		// The archetype part is dropped when localization returns nothing or its missing-key text
		// containing "BAD ID =".
		if (!string.IsNullOrEmpty(wargearText) && !wargearText.Contains("BAD ID ="))
		{
			rarityText += " - " + wargearText;
		}

		// The combined rarity and slot line goes into the slot type label.
		SetText("item_slotType", rarityText);

		// Set the item graphic/icon
		GameObject go = GetElement(Elements.description_item_icon.ToString());
		if (go != null)
		{
			UISprite icon = go.GetComponent<UISprite>();
			if (icon != null)
			{
				// The description icon uses the same "iconS_" prefix as the rows.
				string imageName = "iconS_" + ich.CurrentCategory().FilteredWargear[index].icon;
				WargearIconHelper.SetIcon(icon, imageName);
			}
		}
		
		go = GetElement("forging_description_icon");
		if (go != null)
		{
			UISprite icon = go.GetComponent<UISprite>();
			if (icon != null)
			{
				// The forging icon always shows the generic gear background.
				WargearIconHelper.SetIcon(icon, "icon_gear_bg");
			}
		}

		// set the icon background colour
		Color rarityColour = Color.black;
		// The icon background uses the frame colour, or black when the rarity is out of range.
		if ((rarityColors.frameColorEntries.Length > itemRarity) && (itemRarity >= 0))
		{
			rarityColour = rarityColors.frameColorEntries[itemRarity].color;
		}
		
		go = GetElement(Elements.description_item_icon_background.ToString());
		if (go != null)
		{
			UISprite ico = go.GetComponent<UISprite>();
			if (ico != null)
			{
				ico.color = rarityColour;
			}
		}

		// Find the panel background sprite for the selected item
		go = GetElement(Elements.PanelBackground_rarity_color.ToString());
		if (go != null)
		{
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.color = nameColour;
			}
		}
		
		// Find the panel background sprite for the selected item
		go = GetElement(Elements.PanelBackground_rarity_color2.ToString());
		if (go != null)
		{
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.color = nameColour;
			}
		}

		// SetupIconFrame
		go = GetElement("description_icon_frame");
		if (go != null)
		{
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite != null)
			{
				// Frame sprites are numbered from 1, so a stored rarity of 3 gives index 2 and
				// "icon_gear_frame_3".
				sprite.spriteName = "icon_gear_frame_" + (itemRarity + 1).ToString();
			}
		}

		// Set the item attributes on the item description panel
		go = GetElement("item_attributes_grid");
		int goCounter = 0;
		if (go != null)
		{
			// The rules lines come from the selected status and its wargear.
			CommonInventoryManager.ItemStatus itemStatus = ich.CurrentCategory().FilteredItemStatuses[index];
			Rules.Wargear itemWargear = ich.CurrentCategory().FilteredWargear[index];
			// These level values do not affect the lines written below.
			int currLevel = itemStatus.level + 1 - 6;
			int maxLevel = itemStatus.maxLevel + 1 - 6;
			int equivalentLevel = GameLogicFunctions.GenerateItemUpgradeRankValue(itemWargear, itemStatus);
			currLevel = Math.Min(currLevel, maxLevel);

			WargearManager wm = m_InventoryPlayer.GetComponent<WargearManager>();

			// If the character already wears an item of this name, that instance's rules text is
			// used. Otherwise a temporary instance is made at the status level.
			Rules.WargearInstance equippedWargearInstance = wm.EquipmentModule.GetEquipmentByName(ich.CurrentCategory().FilteredWargear[index].name);
			List<string> wargearRulesLocDescriptions = new List<string>();
			// The worn instance is used when there is one.
			if (equippedWargearInstance != null)
			{
				wargearRulesLocDescriptions = equippedWargearInstance.GetRulesLocDescriptions(m_InventoryPlayer.gameObject);
			}
			else
			{
				// Otherwise a new instance is created at the item's stored level just to read its
				// rules text.
				wargearRulesLocDescriptions = Rules.Wargear.CreateInstance (ich.CurrentCategory().FilteredItemStatuses[index].name, ich.CurrentCategory().FilteredItemStatuses[index].level).GetRulesLocDescriptions(m_InventoryPlayer.gameObject);
			}
			for (int i = 0; i < wargearRulesLocDescriptions.Count; i++)
			{
				bool firstLine = true;
				List<string> descSegments = StringParseHelper.Truncate(wargearRulesLocDescriptions[i], 32);
				for (int j = 0, count = descSegments.Count; j < count; j++)
				{
					string descSegment = descSegments[j];
					if (firstLine)
					{
						descSegment = "• " + descSegment;
						firstLine = false;
					}
					AddAttributeStringToGrid(go, goCounter, descSegment, string.Empty);
					goCounter++;
				}
			}
		}
		
		// Leftover rows are trimmed as in the other panels.
		for (int i = goCounter; i < go.transform.childCount; i++)
		{
			Destroy(go.transform.GetChild(i).gameObject);
		}
		
		go.GetComponent<UIGrid>().Reposition();

		selectedItemDraggablePanel.ResetPosition();
		selectedCharacterDraggablePanel.ResetPosition();
		
		// Store rows only offer a sell price when they are rewards, which can be scrapped. Store
		// purchases hide the button.
		if (ich.name.Equals("Store"))
		{
			// The reward check strips the row's index prefix.
			if (this.IsRewardItem (ich.CurrentCategory().FilteredItemStatuses[index].name))
			{
				int itemSellPrice = GameLogicFunctions.GenerateItemSellPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, ich.CurrentCategory().FilteredWargear[index]);
				buySellInfo.SetSellInfo(true, Rules.RulesManager.Instance().callbacks.GetDisplayNumber(itemSellPrice));
			}
			else
			{
				buySellInfo.HideBuySellButton();
			}
		}
		else
		{
			// Only inventory rows show the currency icon on the sell button.
			bool hasCurrencyIcon = false;
			if (ich.name.Equals("Inventory"))
			{
				hasCurrencyIcon = true;
			}

			// Premium items are shown as selling for regular currency.
			GameConst.CurrencyEnum sellCurrencyType = (GameConst.CurrencyEnum)ich.CurrentCategory().FilteredItemStatuses[index].currencyType;
			// Only premium is remapped here. Free items keep their currency type.
			if (sellCurrencyType == GameConst.CurrencyEnum.PREMIUM_CURRENCY)
			{
				sellCurrencyType = GameConst.CurrencyEnum.CURRENCY;
			}
			int itemSellPrice = GameLogicFunctions.GenerateItemSellPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, ich.CurrentCategory().FilteredWargear[index]);
			buySellInfo.SetSellInfo(hasCurrencyIcon, Rules.RulesManager.Instance().callbacks.GetDisplayNumber(itemSellPrice));
			buySellInfo.SetSellIcon(sellCurrencyType);
		}

		// An item at or above its maximum level shows the max-level state instead of upgrade
		// controls.
		if (ich.CurrentCategory().FilteredItemStatuses[index].level >= ich.CurrentCategory().FilteredItemStatuses[index].maxLevel)
		{
			upgradeInfo.SetAtMaxLevel();
		}
		else
		{
			// Upgrade duration for the next level.
			double itemUpgradeSeconds = GameLogicFunctions.GenerateUpgradeTime(ich.CurrentCategory().FilteredItemStatuses[index].level, ich.CurrentCategory().FilteredWargear[index]);
			// Store rows preview the upgrade price and duration with the button disabled.
			if (ich.name.Equals("Store"))
			{
				// only the amount of upgrade time is needed
				uint currentTimeSince = (uint)Time.time;
				// Time.time serves only as a base for the duration. GetTimeBetween is given now
				// and now plus the upgrade seconds.
				uint totalTimeUpgrade = (uint)itemUpgradeSeconds + currentTimeSince;
				int itemUpgradePrice = GameLogicFunctions.GenerateItemUpgradePrice(ich.CurrentCategory().FilteredItemStatuses[index], ich.CurrentCategory().FilteredWargear[index]);
				string itemUpgradePricePrettyPrint = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(itemUpgradePrice);
				// The store preview shows price and duration with the button disabled.
				upgradeInfo.DisableUpgradeButton(itemUpgradePricePrettyPrint, CampaignManager.GetTimeBetween(currentTimeSince, totalTimeUpgrade));
			}
			else if ((ich.CurrentCategory().FilteredItemStatuses[index].state == (int)CommonInventoryManager.InventoryStates.UpgradingOwned) ||
			         (ich.CurrentCategory().FilteredItemStatuses[index].state == (int)CommonInventoryManager.InventoryStates.UpgradingEquipped))
			{
				// Upgrades shorter than 10 seconds offer no paid skip.
				if (itemUpgradeSeconds < 10.0)
				{
					upgradeInfo.HideUpgradeButton();
				}
				else
				{
					// Longer upgrades show the premium skip price.
					int itemUpgradeSkip = GameLogicFunctions.GenerateItemUpgradeSkipPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, ich.CurrentCategory().FilteredWargear[index], itemUpgradeSeconds);
					string itemUpgradeSkipPricePrettyPrint = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(itemUpgradeSkip);
					upgradeInfo.SetSkipUpgradeCost(itemUpgradeSkipPricePrettyPrint);
				}
			}
			else
			{
				// Owned or equipped items that are not upgrading show price, duration and rank.
				int itemUpgradePrice = GameLogicFunctions.GenerateItemUpgradePrice(ich.CurrentCategory().FilteredItemStatuses[index], ich.CurrentCategory().FilteredWargear[index]);
				string itemUpgradePricePrettyPrint = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(itemUpgradePrice);
				uint currentTimeSince = (uint)Time.time;
				uint totalTimeUpgrade = (uint)itemUpgradeSeconds + currentTimeSince;
				// The rank value is shown as the level the item upgrades to.
				int levelOfItemDisplayed = GameLogicFunctions.GenerateItemUpgradeRankValue(ich.CurrentCategory().FilteredWargear[index], ich.CurrentCategory().FilteredItemStatuses[index]);
				// The upgrade button is filled with price, duration and rank.
				upgradeInfo.SetUpgradeInfo(itemUpgradePricePrettyPrint, CampaignManager.GetTimeBetween(currentTimeSince, totalTimeUpgrade), levelOfItemDisplayed.ToString());
			}
		}
	}

	/// <summary>
	/// Store buy button. It invokes the selected row's status, which for purchaseable states runs
	/// OnInvokedPurchaseable through the state table.
	/// </summary>
	public void BuyItem()
	{
		// The NGUI button that was pressed.
		GameObject go = UIButton.current.gameObject;
		if (go != null)
		{
			// The row's handler sits two levels above the buy button. The current handler is the
			// fallback.
			InventoryComponentHandler ich = go.transform.parent.parent.GetComponent<InventoryComponentHandler>();
			if (ich == null)
			{
				ich = m_manager.GetCurrentInventoryComponentHandler();
			}
			// The manager's current index picks the status.
			m_manager.InvokeItem(ich.CurrentCategory().FilteredItemStatuses[m_manager.GetCurrentItemIndex()]);
		}

		// Onboarding is told about the purchase attempt whether or not the button was found.
		OnboardingManager.Instance.RunGearPurchasedEvent();
	}

	/// <summary>
	/// Claim button on a reward. It moves the reward into the inventory, or marks it consumed, and
	/// removes it from pending rewards. When the rewards run out the store returns to normal.
	/// </summary>
	public void ClaimItem()
	{
		GameObject go = UIButton.current.gameObject;
		Rules.Wargear item = m_manager.GetCurrentItem();
		InventoryComponentHandler ich = m_InventoryGrid.GetComponent<InventoryComponentHandler>();
		// Gear needs a free inventory slot. Consumables are claimed regardless.
		if (ich.CurrentCategory().FilteredWargear.Count >= IPlayerData.maxInventorySize && !item.archetype.Equals("Consumable"))
		{
			Rules.RulesManager.instance.GetByName<Rules.Popup>("inventoryFull", true).Execute(null, null, null);
		}
		else
		{
			// Claiming unlocks the codex entry for the item's archetype.
			OnboardingManager.Instance.UnlockCodex(item.archetype + "_codex");

			// Only the first reward with this name is removed, and the loop stops right away so
			// the list is not changed while it is being walked.
			foreach (PlayerData.StoreItem s in currentCharacterRewards)
			{
				if (item.name.Equals(s.itemName))
				{
					currentCharacterRewards.Remove(s);
					break;
				}
			}
			
			// The claimed item is selected in the inventory on the next LateUpdate, after the
			// handlers have been rebuilt.
			m_InventoryItemSelected = item.name;
			// Consumables go straight to Consumed, which SavePlayerGearAndPurchases later removes
			// from saved gear.
			if (!item.archetype.Equals("Consumable"))
			{
				m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Owned);
			}
			else
			{
				m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Consumed);
			}

			// The claim button is hidden.
			if (go != null)
			{
				go.gameObject.SetActive(false);
			}

			// Once no rewards remain, the store grid switches back to the Store category.
			if (currentCharacterRewards.Count == 0)
			{
				m_HaveRewards = false;
				InventoryComponentHandler currentICH = m_manager.GetCurrentInventoryComponentHandler();
				m_manager.SetCategory(m_StoreCategory, currentICH);
			}

			// Fires the item's rule list on the character with an empty event name.
			m_InventoryPlayer.GetComponent<RulesHandle>().FireEventOnRuleList(string.Empty, item.ruleList);

			PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
			if (pbm != null)
			{
				pbm.RefreshPlayerStats();
			}

			// Both the inventory and the store are rebuilt in LateUpdate.
			m_ShouldUpdateComponentHandlers = true;
			m_ShouldUpdateStoreComponentHandler = true;
		}
	}

	/// <summary>
	/// Sell button router: store rows are scrapped as rewards, inventory rows go through a
	/// confirmation popup. Other handlers are ignored.
	/// </summary>
	public void CheckAndSell(GameObject button)
	{
		// SHOULD ONLY BE CALLED FROM THE SELL BUTTON
		InventoryComponentHandler currentICH = m_manager.GetCurrentInventoryComponentHandler();
		// Does nothing when there is no current handler.
		if (currentICH != null)
		{
			// Store rows are sold as rewards without a popup.
			if (currentICH.name.Equals("Store"))
			{
				SellRewardItem(button);
			}
			else if (currentICH.name.Equals("Inventory"))
			{
				SellConfirmation(button);
			}
		}
	}
	
	/// <summary>
	/// Scraps the selected reward for its sell price in its own currency, then removes it from
	/// pending rewards and selects the first store row.
	/// </summary>
	public void SellRewardItem(GameObject button)
	{
		Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
		InventoryComponentHandler ich = m_StoreGrid.GetComponent<InventoryComponentHandler>();
		int index = m_manager.GetCurrentItemIndex();
		Rules.Wargear item = m_manager.GetCurrentItem();
		// The index and item come from the manager, while the status is read from the store
		// handler's current category.
		int itemSellPrice = GameLogicFunctions.GenerateItemSellPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, item);

		// The reward pays in its own currency type.
		GameConst.CurrencyEnum sellCurrencyType = (GameConst.CurrencyEnum)ich.CurrentCategory().FilteredItemStatuses[index].currencyType;
		GameLogicFunctions.AppendCurrencyByTypeToKeyValueData(ref kvd, sellCurrencyType, itemSellPrice);
		// The sale is credited through GiveCurrency.
		GameLogicFunctions.GiveCurrency(kvd, true);

		if (SellItemForCurrencyVFX != null)
		{
			SellItemForCurrencyVFX.SetActive(true);

			// Play VFX and sound effect

			this.PlaySFX("aud_ui_tracer_v1");
		}

		CarnageAnalytics.GearScrapped (Localytics.Instance, item, sellCurrencyType, itemSellPrice);
		
		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		if (pbm != null)
		{
			pbm.RefreshPlayerStats();
		}

		// Removes the first matching reward and stops the loop right away.
		foreach (PlayerData.StoreItem s in currentCharacterRewards)
		{
			if (item.name.Equals(s.itemName))
			{
				currentCharacterRewards.Remove(s);
				break;
			}
		}

		// When the last reward is gone, the store grid returns to the Store category.
		if (currentCharacterRewards.Count == 0)
		{
			m_HaveRewards = false;
			m_manager.SetCategory(m_StoreCategory, ich);
		}
		
		// The first store row becomes the selection.
		SetContextCurrentItem(0, ich);
		
		m_ShouldUpdateComponentHandlers = true;
		m_ShouldUpdateStoreComponentHandler = true;
	}
	
	/// <summary>
	/// Shows or hides the action button on a store row: the reward button for rewards, the buy
	/// button otherwise.
	/// </summary>
	public void SetBuyButton(bool isActive, GameObject go)
	{
		// The module is looked up in the row's children.
		StoreRewardItemModule storeRewardItem = go.GetComponentInChildren<StoreRewardItemModule>();

		// If the item is in the reward section, set the reward button, otherwise the buy button
		if (storeRewardItem != null)
		{
			// Reward status is decided by the row's name with its index prefix stripped.
			if (IsRewardItem(storeRewardItem.name))
			{
				storeRewardItem.SetRewardButtonActive(isActive, this);
			}
			else
			{
				storeRewardItem.SetBuyButtonActive(isActive, this);
			}
		}
	}

	/// <summary>
	/// True when a store row name, after its index prefix, matches a pending reward's item name.
	/// </summary>
	public bool IsRewardItem(string itemName)
	{
		// The name of the Store Grid items will be in the form of index_InventoryComponentItemName which will need to be trimmed for the check
		int place = itemName.IndexOf("_");
		// For "2_Blade" this yields "Blade". Only the first underscore is stripped, so "0_a_b"
		// yields "a_b". Without any underscore IndexOf returns -1 and the whole name is kept.
		string itemNameTrim = itemName.Substring(place+1);
		bool found = false;
		List<string> currentCharacterRewardsName = new List<string>();
		foreach (PlayerData.StoreItem storeItem in currentCharacterRewards)
		{
			currentCharacterRewardsName.Add (storeItem.itemName);
		}
		// The match is exact and case-sensitive.
		if (currentCharacterRewardsName.Contains(itemNameTrim))
		{
			found = true;
		}
		return found;
	}
	
	/// <summary>
	/// Sets a store row's price text and currency icon.
	/// </summary>
	public void SetBuyValue(GameObject go, string buyValue, GameConst.CurrencyEnum buttonCurrencyType)
	{
		StoreRewardItemModule storeRewardItem = go.GetComponentInChildren<StoreRewardItemModule>();
		if (storeRewardItem != null)
		{
			storeRewardItem.SetBuyValue(buyValue);
			storeRewardItem.SetBuyButtonIcon(buttonCurrencyType);
		}
	}
	
	public void SetNewIndicator(GameObject go)
	{
	}

	/// <summary>
	/// Offers to pay for an upgrade with premium currency when regular currency is short. OK runs
	/// CannotAffordUpgrade.
	/// </summary>
	public void CannotAffordUpgradeConfirmation()
	{
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		if (ich != null)
		{
			// Popup definition looked up by name.
			Rules.Popup p = Rules.RulesManager.instance.GetByName<Rules.Popup>("cannotAffordUpgrade", true);
			// "$" fills the title's placeholder.
			string[] titleArgs = new string[] { "$" };
			int index = m_manager.GetCurrentItemIndex();
			Rules.Wargear item = m_manager.GetCurrentItem();
			CommonInventoryManager.ItemStatus itemStatus = ich.CurrentCategory().FilteredItemStatuses[index];
			// The premium price depends on the item's current level.
			int itemCost = GameLogicFunctions.GenerateUpgradePremiumPrice(itemStatus.level, item);

			string description = LocManager.Instance.GetLocString("cannotAffordUpgradeDesc");
			
			string currencyName = "currencySilver";
			string localizedCurrencyName = LocManager.Instance.GetLocString(currencyName);
			string[] descArgs = new string[] { localizedCurrencyName };
			// The title is built from the "$" argument and the localized currency name.
			string title = LocManager.Instance.GetSubstitutedLocString("cannotAffordTitle", titleArgs, descArgs, true);
			p.Execute(title, description, itemCost.ToString());
			// The handler stays registered until CannotAffordUpgrade clears all button events.
			PopupManager.Instance.okButtonClicked += CannotAffordUpgrade;
		}
	}

	/// <summary>
	/// Offers to buy the selected item with premium currency instead. OK runs CannotAfford.
	/// </summary>
	public void CannotAffordConfirmation()
	{
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		if (ich != null)
		{
			Rules.Popup p = Rules.RulesManager.instance.GetByName<Rules.Popup>("cannotAfford", true);
			string[] titleArgs = new string[] { "$" };
			int index = m_manager.GetCurrentItemIndex();
			Rules.Wargear item = m_manager.GetCurrentItem();
			CommonInventoryManager.ItemStatus itemStatus = ich.CurrentCategory().FilteredItemStatuses[index];
			// Premium price for the item at its current level.
			int itemCost = GameLogicFunctions.GenerateItemPremiumPrice(itemStatus.level, item);

			string description = LocManager.Instance.GetLocString("cannotAffordDesc");

			// The title names the currency the player lacks, which is the item's regular currency
			// type.
			string currencyName = "currencySilver";
			// Items priced in regular currency name that currency in the title.
			if (itemStatus.currencyType == (int)GameConst.CurrencyEnum.CURRENCY)
			{
				currencyName = "currencyBloodOre";
			}
			string localizedCurrencyName = LocManager.Instance.GetLocString(currencyName);
			string[] descArgs = new string[] { localizedCurrencyName };
			string title = LocManager.Instance.GetSubstitutedLocString("cannotAffordTitle", titleArgs, descArgs, true);
			p.Execute(title, description, itemCost.ToString());
			// Cleared again when CannotAfford runs.
			PopupManager.Instance.okButtonClicked += CannotAfford;
		}
	}

	/// <summary>
	/// Confirms the premium purchase. If premium currency still falls short, it opens the purchase
	/// screen.
	/// </summary>
	public void CannotAfford()
	{
		// Clears popup button events so this handler runs once per click.
		PopupManager.Instance.ClearAllButtonEvent();
		Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		int index = m_manager.GetCurrentItemIndex();
		Rules.Wargear item = m_manager.GetCurrentItem();
		CommonInventoryManager.ItemStatus itemStatus = ich.CurrentCategory().FilteredItemStatuses[index];
		// The price is recomputed instead of taken from the popup.
		int itemCost = GameLogicFunctions.GenerateItemPremiumPrice(itemStatus.level, item);
		GameLogicFunctions.AppendCurrencyByTypeToKeyValueData(ref kvd, GameConst.CurrencyEnum.PREMIUM_CURRENCY, itemCost);

		List<GameLogicFunctions.CostFailType> failedCostAttempts;
		// The premium balance is checked again at the moment of confirmation.
		if (GameLogicFunctions.CostCheck(kvd, out failedCostAttempts))
		{
			CompleteThePurchase(item, kvd);
			CarnageAnalytics.GearPurchased (Localytics.Instance, item, GameConst.CurrencyEnum.PREMIUM_CURRENCY, itemCost, true);
		}
		else
		{
			// Not enough premium currency leads to the purchase screen.
			Singleton<GameManager>.Instance.TransitionScene ("purchase_screen", false);
		}
	}

	/// <summary>
	/// Confirms the premium upgrade. On a shortage it opens the purchase screen.
	/// </summary>
	public void CannotAffordUpgrade()
	{
		PopupManager.Instance.ClearAllButtonEvent();
		Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		List<GameObject> goList = ich.GetListOfICHObjects();
		int index = m_manager.GetCurrentItemIndex();
		Rules.Wargear item = m_manager.GetCurrentItem();
		CommonInventoryManager.ItemStatus itemStatus = ich.CurrentCategory().FilteredItemStatuses[index];
		// Same premium upgrade price that the popup showed.
		int itemCost = GameLogicFunctions.GenerateUpgradePremiumPrice(itemStatus.level, item);
		GameLogicFunctions.AppendCurrencyByTypeToKeyValueData(ref kvd, GameConst.CurrencyEnum.PREMIUM_CURRENCY, itemCost);

		List<GameLogicFunctions.CostFailType> failedCostAttempts;
		if (GameLogicFunctions.CostCheck(kvd, out failedCostAttempts))
		{
			// CompleteTheUpgrade charges the premium cost and starts the upgrade.
			CompleteTheUpgrade(item, kvd, itemStatus);
		}
		else
		{
			Singleton<GameManager>.Instance.TransitionScene ("purchase_screen", false);
		}
	}

	/// <summary>
	/// Finishes a purchase. It fires one-time events, removes the item from the saved list it came
	/// from, makes it owned or consumed, refreshes the inventory, fires the item's rules, then
	/// charges the cost and selects the newest inventory row.
	/// </summary>
	public void CompleteThePurchase(Rules.Wargear curItem, Rules.KeyValueData kvd)
	{
		// Unlock the wargear codices if applicable
		OnboardingManager.Instance.UnlockCodex(curItem.archetype + "_codex");

		// The status is captured before the selection moves, because SetContextCurrentItem below
		// changes the current item.
		CommonInventoryManager.ItemStatus itemStatus = m_manager.GetCurrentItemStatus();

		// The first purchase of each archetype fires "on_first_time_purchased_<archetype>" once
		// ever. The name is remembered in oneTimeEvents.
		string eventName = "on_first_time_purchased_" + curItem.archetype;
		// The event fires only if the name is not in oneTimeEvents yet.
		if (!OnboardingManager.Instance.oneTimeEvents.Contains(eventName))
		{
			this.m_rulesHandle.FireEvent(eventName, this.gameObject);
			OnboardingManager.Instance.oneTimeEvents.Add(eventName);
		}

		// first remove from the pd and store
		InventoryComponentHandler ich = m_StoreGrid.GetComponent<InventoryComponentHandler>();

		// The store handler's current category decides which saved list the item is taken from.
		string catType = ich.CurrentCategory().name;
		// Only the first entry with a matching name is removed from the character's list.
		switch (catType)
		{
			case "Store":
			{
				// The character's key must exist in storeItems, or the indexer throws.
				List<PlayerData.StoreItem> storeItems = GameManager.Instance.SavedData.PersistentPlayerData.storeItems[IPlayerData.characterName];
				for (int i = 0, count = storeItems.Count; i < count; i++)
				{
					if (storeItems[i].itemName == curItem.name)
					{
						storeItems.RemoveAt(i);
						break;
					}
				}
				break;
			}
			case "Armoury":
			{
				List<PlayerData.StoreItem> armouryItems = GameManager.Instance.SavedData.PersistentPlayerData.armouryItems[IPlayerData.characterName];
				for (int i = 0, count = armouryItems.Count; i < count; i++)
				{
					if (armouryItems[i].itemName == curItem.name)
					{
						armouryItems.RemoveAt(i);
						break;
					}
				}
				break;
			}
			case "PurchasedSupply":
			{
				List<PlayerData.StoreItem> supplyCacheItems = GameManager.Instance.SavedData.PersistentPlayerData.supplyCacheItems[IPlayerData.characterName];
				for (int i = 0; i < supplyCacheItems.Count; i++)
				{
					if (supplyCacheItems[i].itemName == curItem.name)
					{
						supplyCacheItems.RemoveAt(i);
						break;
					}
				}
				break;
			}
		}

		// update things so the purchase item is owned and equipped
		// State change has to be first or currentItemState won't have the right value
		if (!curItem.archetype.Equals("Consumable"))
		{
			// Gear becomes Owned.
			m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Owned);
		}
		else
		{
			m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Consumed);
		}

		// Adds one purchase of this item to the purchase records.
		m_manager.UpdatePlayerPurchases(itemStatus.name, 1);
		// Set the end time to now
		itemStatus.TimeEnd = System.DateTime.Now;

		// Once the item has moved, the current handler's first row is selected.
		InventoryComponentHandler currentICH = m_manager.GetCurrentInventoryComponentHandler();
		List<GameObject> goList = currentICH.GetListOfICHObjects();
		// Handlers without rows skip the reselection.
		if (goList.Count > 0)
		{
			SetContextCurrentItem(0, currentICH);
		}

		// The inventory is rebuilt right away, so the bought item has a row before it is selected
		// at the end.
		m_manager.UpdateInventoryComponentHandler(m_InventoryGrid.GetComponent<InventoryComponentHandler>());

		m_manager.RefreshCurrentItem();

		// Fires the item's rule list on the character with an empty event name.
		m_InventoryPlayer.GetComponent<RulesHandle>().FireEventOnRuleList(string.Empty, curItem.ruleList);

		// update currency amounts last, after everything else is done
		GameLogicFunctions.ApplyCosts(kvd);
		// The player bar shows the new balance.
		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		if (pbm != null)
		{
			pbm.RefreshPlayerStats();
		}

		// Item icons are refreshed.
		SetItemIconStates();

		// Move the selector over the item bought
		GameObject goToSelect = (m_InventoryGrid.GetChild(m_InventoryGrid.GetChildList().size -1)).gameObject;
		ItemSelected (goToSelect);
	}

	/// <summary>
	/// Charges an upgrade, moves the item into an upgrading state that depends on where it sits,
	/// starts its row timer, and updates the skip-cost display.
	/// </summary>
	public void CompleteTheUpgrade(Rules.Wargear curItem, Rules.KeyValueData kvd, CommonInventoryManager.ItemStatus itemStatus)
	{
		// Charges the cost first, so the upgrade only starts once the cost has been taken.
		GameLogicFunctions.ApplyCosts(kvd);

		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		int index = m_manager.GetCurrentItemIndex();
		List<GameObject> goList = ich.GetListOfICHObjects();
		
		// Row at the manager's current index. An index past the handler's rows throws.
		InventoryItemModule iim = goList[index].GetComponent<InventoryItemModule>();
		
		PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
		if (pbm != null)
		{
			pbm.RefreshPlayerStats();
		}
		
		// Inventory items become UpgradingOwned and are reselected after the next rebuild.
		if (ich.name.Equals ("Inventory"))
		{
			m_InventoryItemSelected = m_manager.GetCurrentItem().name;
			m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.UpgradingOwned);
		}
		else if (!ich.name.Equals("Store"))
		{
			// Slot items become UpgradingEquipped. Store items keep their state.
			m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.UpgradingEquipped);
		}
		
		// The row shows the upgrade progress bar.
		if (iim != null)
		{
			iim.SetItemUpgrading(true, itemStatus.TimeStart, itemStatus.TimeEnd);
		}
		
		// only the amount of upgrade time is needed
		double itemUpgradeSeconds = GameLogicFunctions.GenerateUpgradeTime(ich.CurrentCategory().FilteredItemStatuses[index].level, ich.CurrentCategory().FilteredWargear[index]);
		// Upgrades shorter than 10 seconds hide the skip button, matching SetItemDescriptionPanel.
		if (itemUpgradeSeconds < 10.0)
		{
			upgradeInfo.HideUpgradeButton();
		}
		else
		{
			int itemUpgradeSkip = GameLogicFunctions.GenerateItemUpgradeSkipPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, ich.CurrentCategory().FilteredWargear[index], itemUpgradeSeconds);
			string itemUpgradeSkipPricePrettyPrint = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(itemUpgradeSkip);
			upgradeInfo.SetSkipUpgradeCost(itemUpgradeSkipPricePrettyPrint);
		}

		// Handlers rebuild in LateUpdate.
		m_ShouldUpdateComponentHandlers = true;

		// Analytics takes the amount from the first cost entry.
		CarnageAnalytics.GearUpgraded (Localytics.Instance, curItem, GameConst.CurrencyEnum.CURRENCY, Convert.ToInt32(kvd[0].value));
	}

	/// <summary>
	/// Asks before scrapping an inventory item, showing its sell price and a currency icon. OK runs
	/// SellItem.
	/// </summary>
	public void SellConfirmation(GameObject sellButton)
	{
		// The sale effect is reset so it can play again after confirmation.
		if (SellItemForCurrencyVFX != null)
		{
			SellItemForCurrencyVFX.SetActive(false);
		}

		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		// Only inventory items can be scrapped this way.
		if ((ich != null) && (ich.name.Equals("Inventory")))
		{
			// The pressed sell button is kept in itemToSell.
			itemToSell = sellButton;
			Rules.Popup p = Rules.RulesManager.instance.GetByName<Rules.Popup>("sellItem", true);

			// set the icon for the popup
			int index = m_manager.GetCurrentItemIndex();
			// The icon shows pvp currency for pvp-priced items and regular currency for the rest.
			GameConst.CurrencyEnum sellItemCurrencyType = (GameConst.CurrencyEnum)ich.CurrentCategory().FilteredItemStatuses[index].currencyType;
			// Only pvp-priced items get the pvp icon.
			if (sellItemCurrencyType == GameConst.CurrencyEnum.PVP_CURRENCY)
			{
				p.icon = "ui_shared_currencyIcon_pvp";
			}
			else
			{
				p.icon = "ui_shared_currencyIcon_inGame";
			}

			Rules.Wargear item = m_manager.GetCurrentItem();
			// The popup's value is the sell price at the item's current level.
			int itemCost = GameLogicFunctions.GenerateItemSellPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, item);

			string description = LocManager.Instance.GetLocString("scrap_item_id");
			p.Execute(null, description, itemCost.ToString());
			// Cleared by SellItem.
			PopupManager.Instance.okButtonClicked += SellItem;
		}
	}

	/// <summary>
	/// Scraps the selected inventory item. It credits the sell price, marks the item Consumed so
	/// saving drops it, forgets its cached store status, and returns to character info.
	/// </summary>
	public void SellItem()
	{
		// Clears popup button events so this runs once per confirmation.
		PopupManager.Instance.ClearAllButtonEvent();
		Rules.Wargear item = m_manager.GetCurrentItem();
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		// Runs only when there is a current item in the Inventory handler.
		if ((item != null) && (ich != null) && (ich.name.Equals("Inventory")))
		{
			Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
			int index = m_manager.GetCurrentItemIndex();
			int itemSellPrice = GameLogicFunctions.GenerateItemSellPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, item);

			GameConst.CurrencyEnum sellCurrencyType = (GameConst.CurrencyEnum)ich.CurrentCategory().FilteredItemStatuses[index].currencyType;
			// Premium and free items pay out in regular currency. Pvp items keep pvp currency.
			if (sellCurrencyType == GameConst.CurrencyEnum.PREMIUM_CURRENCY || sellCurrencyType == GameConst.CurrencyEnum.FREE)
			{
				sellCurrencyType = GameConst.CurrencyEnum.CURRENCY;
			}

			if (SellItemForCurrencyVFX != null)
			{
				SellItemForCurrencyVFX.SetActive(true);

				// Play VFX and sound effect

				this.PlaySFX("aud_ui_tracer_v1");
			}

			// The payout is credited here.
			GameLogicFunctions.AppendCurrencyByTypeToKeyValueData(ref kvd, sellCurrencyType, itemSellPrice);
			GameLogicFunctions.GiveCurrency(kvd, true);
			
			PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
			if (pbm != null)
			{
				pbm.RefreshPlayerStats();
			}
			
			// Consumed items are removed from saved gear by SavePlayerGearAndPurchases.
			m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Consumed);
			// The next store row for this name starts from a fresh status instead of this sold
			// one.
			itemStatusLookup.Remove(item.name);

			m_ShouldUpdateComponentHandlers = true;
			// Returns to character info.
			ItemSelected(null);

			// The attribute labels fall back to their original values in white.
			SetAttributesToOriginal(m_manager.GetAttributes());

			CarnageAnalytics.GearScrapped (Localytics.Instance, item, sellCurrencyType, itemSellPrice);
		}
	}

	/// <summary>
	/// Shows the confirmation for buying one more inventory row. OK runs PurchaseInventorySlot.
	/// </summary>
	public void InventoryPurchasePopup()
	{
		// Popup definition looked up by name.
		Rules.Popup popup = Rules.RulesManager.instance.GetByName<Rules.Popup>("purchaseInventorySlot", true);

		// Add details like the cost of the popup here

		string[] titleArgs = new string[] { "$" };
		// Rows owned so far. maxInventorySize 8 gives 2.
		int inventorySlotPurchases = IPlayerData.maxInventorySize/ItemsPerInventorySlot;
		// The next row costs 25 times the rows owned, so 50 when 2 rows are owned.
		int inventorySlotPrice = InventorySlotPremiumCost * inventorySlotPurchases;
		string[] descArgs = new string[] { inventorySlotPrice.ToString() };

		// Create the new unique prompt for the DR/SP for the buy button
		string purchaseDescr = "buy_inventory_slot_" + inventorySlotPurchases.ToString() + "-" + inventorySlotPrice.ToString();

		// The title substitutes "$" and the price.
		string title = LocManager.Instance.GetSubstitutedLocString("purchase_inventory_slot", titleArgs, descArgs, true);
		popup.Execute(null, title, null);
		// Cleared by PurchaseInventorySlot.
		PopupManager.Instance.okButtonClicked += PurchaseInventorySlot;
	}

	/// <summary>
	/// Buys one inventory row with premium currency and unlocks it on the panel, or shows the
	/// failure popup.
	/// </summary>
	public void PurchaseInventorySlot()
	{
		PopupManager.Instance.ClearAllButtonEvent();
		Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
		// Same price formula as the popup, so the charge matches what was shown.
		int inventorySlotPurchases = IPlayerData.maxInventorySize/ItemsPerInventorySlot;
		// 25 premium units times the rows owned.
		int inventorySlotPrice = InventorySlotPremiumCost * inventorySlotPurchases;
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref kvd, inventorySlotPrice);
		
		List<GameLogicFunctions.CostFailType> failedCostAttempts;
		// Checks the premium balance.
		if (GameLogicFunctions.CostCheck(kvd, out failedCostAttempts))
		{
			GameLogicFunctions.ApplyCosts(kvd);
			PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
			if (pbm != null)
			{
				pbm.RefreshPlayerStats();
			}

			// Adds 4 item spaces. For example, 8 becomes 12.
			IPlayerData.maxInventorySize += ItemsPerInventorySlot;
			
			InventoryComponentHandler ich = m_InventoryGrid.GetComponent<InventoryComponentHandler>();
			// The panel module sits two levels above the grid.
			InventoryPanelModule ipm = m_InventoryGrid.transform.parent.parent.GetComponent<InventoryPanelModule>();
			if (ipm != null)
			{
				// Unlocks the row with the new 1-based number, so 12 / 4 = 3 unlocks row 3.
				ipm.UnlockInventorySlot(IPlayerData.maxInventorySize/ItemsPerInventorySlot);
			}
			if (ich != null)
			{
				m_manager.UpdateInventoryComponentHandler(ich);
			}
		}
		else
		{
			// Show a popup that the player doesn't have enough currency for the slot
			Rules.RulesManager.instance.GetByName<Rules.Popup>("purchaseInventorySlotFailed", true).Execute(null, null, null);
		}
	}
	
	/// <summary>
	/// First quick-switch button. It switches to the highest-ranked other character, rebuilds the
	/// screen and portrait models, and shows character info. With a single character it opens the
	/// character purchase screen.
	/// </summary>
	public void CharacterSwitch()
	{
		// More than one character is needed to switch.
		if (IPlayerData.characterCount > 1)
		{
			// The highest-ranked other character is computed from saved level and experience.
			string nextHighestCharacter = GetHighestNonUsedCharacter();
			PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
			// The saved current character changes before the screen is refreshed, because the
			// refresh reads it.
			pd.SwitchCurrentCharacter(nextHighestCharacter);
			
			// Refresh the screen
			RefreshScreenOnCharacterChange();

			// Also asks for the first store row to be selected.
			m_SetFirstStoreElementSelected = true;
			PopulateAttributes(m_manager.GetAttributes());

			// Rankings are recomputed against the new current character for the portrait models.
			string nextHighestNonUsedCharacter = GetHighestNonUsedCharacter();
			if (!string.IsNullOrEmpty(nextHighestNonUsedCharacter))
			{
				// Model for the second portrait, 100 units to the right.
				SetupCharacterModel(nextHighestNonUsedCharacter, ref m_characterModel2, new Vector3(m_playerModelPosition.transform.localPosition.x + 100, m_playerModelPosition.transform.localPosition.y, m_playerModelPosition.transform.localPosition.z));
			}

			// Model for the third portrait, 200 units to the right.
			string nextHighestNonUsedCharacter2 = GetSecondHighestNonUsedCharacter();
			if (!string.IsNullOrEmpty(nextHighestNonUsedCharacter2))
			{
				SetupCharacterModel(nextHighestNonUsedCharacter2, ref m_characterModel3, new Vector3(m_playerModelPosition.transform.localPosition.x + 200, m_playerModelPosition.transform.localPosition.y, m_playerModelPosition.transform.localPosition.z));
			}

			// The store handler is passed in.
			InventoryComponentHandler storeICH = m_StoreGrid.GetComponent<InventoryComponentHandler>();
			// -1 shows character info without changing the manager's selection.
			SetContextCurrentItem(-1, storeICH);
		}
		else
		{
			// Only one character owned, so the character purchase screen opens.
			Singleton<GameManager>.Instance.TransitionScene ("purchase_character_screen", false);
		}
		
		// The toggles are refreshed for the new ranking in both cases.
		SetQuickSwitchIcons();
	}
	
	/// <summary>
	/// Second quick-switch button. It switches to the second-ranked other character, but only when
	/// every purchasable character is owned and there are more than two. Otherwise it opens the
	/// character purchase screen.
	/// </summary>
	public void CharacterSwitch2()
	{
		// Requires every purchasable character to be owned and more than two characters.
		if (HaveAllCharactersBeenPurchased() && (IPlayerData.characterCount > 2))
		{
			// The second-ranked candidate is chosen.
			string nextHighestCharacter = GetSecondHighestNonUsedCharacter();
			PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
			pd.SwitchCurrentCharacter(nextHighestCharacter);
			
			// Refresh the screen
			RefreshScreenOnCharacterChange();

			m_SetFirstStoreElementSelected = true;
			PopulateAttributes(m_manager.GetAttributes());

			string nextHighestNonUsedCharacter = GetHighestNonUsedCharacter();
			if (!string.IsNullOrEmpty(nextHighestNonUsedCharacter))
			{
				SetupCharacterModel(nextHighestNonUsedCharacter, ref m_characterModel2, new Vector3(m_playerModelPosition.transform.localPosition.x + 100, m_playerModelPosition.transform.localPosition.y, m_playerModelPosition.transform.localPosition.z));
			}

			string nextHighestNonUsedCharacter2 = GetSecondHighestNonUsedCharacter();
			if (!string.IsNullOrEmpty(nextHighestNonUsedCharacter2))
			{
				SetupCharacterModel(nextHighestNonUsedCharacter2, ref m_characterModel3, new Vector3(m_playerModelPosition.transform.localPosition.x + 200, m_playerModelPosition.transform.localPosition.y, m_playerModelPosition.transform.localPosition.z));
			}
		}
		else
		{
			Singleton<GameManager>.Instance.TransitionScene ("purchase_character_screen", false);
		}
		
		SetQuickSwitchIcons();
	}

	/// <summary>
	/// Refreshes the rested XP bar and the locked inventory rows, then makes
	/// currentCharacterRewards the saved list for the current character. Rewards from the last
	/// session are merged in once.
	/// </summary>
	public void RefreshCharacterData()
	{
		// The rested XP fill bar element.
		GameObject hold = GetElement("RestXPBarFill");
		if (hold != null)
		{
			// The bar is hidden when there is no rested XP.
			if (GameManager.Instance.SavedData.PersistentPlayerData.CalculateRestedXP(GameManager.Instance.SessionData.InventoryPlayerObject) > 0)
			{
				UISprite expBar = hold.GetComponent<UISprite>();
				if (expBar != null)
				{
					CombatData cd = m_InventoryPlayer.GetComponent<CombatData>();
					if (cd != null)
					{
						// Fill is experience plus rested XP over the experience required. With 300
						// + 200 of 1000 it is 0.5.
						expBar.fillAmount = ((IPlayerData.exp + GameManager.Instance.SavedData.PersistentPlayerData.CalculateRestedXP(GameManager.Instance.SessionData.InventoryPlayerObject)) / cd.expRequired);
					}
				}
			}
			else
			{
				// Hidden when there is no rested XP.
				hold.SetActive(false);
			}
		}
		
		// Same panel module found from the grid's grandparent.
		InventoryPanelModule ipm = m_InventoryGrid.transform.parent.parent.GetComponent<InventoryPanelModule>();
		if (ipm != null)
		{
			ipm.SetLockedRowsGameObject(this.gameObject);
			// 8 spaces give 2 unlocked rows. Rows are numbered from 1, so rows 1 and 2 unlock and
			// row 3 of MaxInventorySlots locks.
			int unlockedInventorySlotRows = IPlayerData.maxInventorySize/ItemsPerInventorySlot;
			// Unlocks rows 1 up to the unlocked count.
			for (int i = 0; i < unlockedInventorySlotRows; i++)
			{
				ipm.UnlockInventorySlot(i + 1);
			}
			// Locks the remaining rows up to MaxInventorySlots.
			for (int i = unlockedInventorySlotRows; i < MaxInventorySlots; i++)
			{
				ipm.LockInventorySlot(i + 1);
			}
		}

		// Rewards are stored per character name.
		string curCharName =  GameManager.Instance.SavedData.PersistentPlayerData.currentCharacterName;

		// Makes sure the character has a reward list before it is referenced below.
		if(!GameManager.Instance.SavedData.PersistentPlayerData.rewardItems.ContainsKey(curCharName))
			GameManager.Instance.SavedData.PersistentPlayerData.rewardItems.Add(curCharName, new List<PlayerData.StoreItem>());

		// A reference, not a copy, so changes made through currentCharacterRewards are saved.
		currentCharacterRewards =  GameManager.Instance.SavedData.PersistentPlayerData.rewardItems[curCharName];

		// Saved only if the merge below changed anything.
		bool updateSavedgame = false;
		// Session rewards are moved into the saved list and then cleared, so a later refresh does
		// not add them again.
		if (GameManager.Instance.SessionData.wargearRewards.Count > 0)
		{
			currentCharacterRewards.AddRange(GameManager.Instance.SessionData.wargearRewards);
			// Cleared so the merge happens once.
			GameManager.Instance.SessionData.wargearRewards.Clear();
			updateSavedgame = true;
		}

		// Loot from the finished level is merged and cleared in the same way.
		if (GameManager.Instance.SessionData.levelResultsData.levelLootRewards.Count > 0)
		{
			currentCharacterRewards.AddRange(GameManager.Instance.SessionData.levelResultsData.levelLootRewards);
			GameManager.Instance.SessionData.levelResultsData.levelLootRewards.Clear();
			updateSavedgame = true;
		}

		// Saves only when the reward list actually changed.
		if (updateSavedgame)
		{
			GameManager.Instance.SavedData.SavePlayerData(false);
		}

		// The rewards flag follows the merged list.
		m_HaveRewards = currentCharacterRewards.Count > 0;
	}
	
	/// <summary>
	/// Rebuilds the screen for the character now saved as current. Data and rewards are loaded
	/// first, then the displayed model is swapped and the manager's gear reloaded, before handler
	/// refreshes and external listeners run.
	/// </summary>
	public void RefreshScreenOnCharacterChange()
	{
		// Reward data is loaded for the new character first.
		RefreshCharacterData();
		// The session swaps in the model for the new character.
		m_InventoryPlayer = GameManager.Instance.SessionData.SwitchInventoryPlayer(IPlayerData.characterName);
		// The manager loads the new model and the character's saved inventory.
		m_manager.UpdatePlayerGearAndProxy(m_InventoryPlayer, IPlayerData.inventory);

		m_InventoryPlayer.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", true);
		
		// Handler rebuilds happen in LateUpdate.
		m_ShouldUpdateComponentHandlers = true;
		m_ShouldUpdateStoreComponentHandler = true;

		// Registered listeners run in order.
		for (int i = 0, count = inventoryScreenCharacterChangeActions.Count; i < count; i++)
		{
			inventoryScreenCharacterChangeActions[i]();
		}

		// The store category list is rebuilt for the new character.
		if (storeCategoryList != null)
		{
			storeCategoryList.ReinitializePopupList();
		}
	}

	/// <summary>
	/// Makes the second toggle available only when another character exists. The third toggle does
	/// the same with the second-ranked character, but only once every purchasable character is
	/// owned.
	/// </summary>
	public void SetQuickSwitchIcons()
	{
		// Second toggle: available when a highest-ranked other character exists.
		if (characterToggle2 != null)
		{
			CharacterToggleModule ctm = characterToggle2.GetComponent<CharacterToggleModule>();
			string nextHighestCharacter = GetHighestNonUsedCharacter();
			if (ctm != null)
			{
				if (!string.IsNullOrEmpty(nextHighestCharacter))
				{
					Rules.Object hold = Rules.RulesManager.Instance().GetByName<Rules.Object>(nextHighestCharacter, true);
					ctm.SetCharacterToggleAvailable(true);
				}
				else
				{
					ctm.SetCharacterToggleAvailable(false);
				}
			}
		}
		
		// Third toggle: only updated when all characters are purchased.
		if (characterToggle3 != null)
		{
			CharacterToggleModule ctm = characterToggle3.GetComponent<CharacterToggleModule>();
			// Without every character purchased, the third toggle keeps its state.
			if (HaveAllCharactersBeenPurchased())
			{
				string nextHighestCharacter = GetSecondHighestNonUsedCharacter();
				if (ctm != null)
				{
					if (!string.IsNullOrEmpty(nextHighestCharacter))
					{
						Rules.Object hold = Rules.RulesManager.Instance().GetByName<Rules.Object>(nextHighestCharacter, true);
						ctm.SetCharacterToggleAvailable(true);
					}
					else
					{
						ctm.SetCharacterToggleAvailable(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the other character with the highest saved level, using experience to break ties. It
	/// returns an empty string when the current character is the only one.
	/// </summary>
	private string GetHighestNonUsedCharacter()
	{
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		string nextCharacter = string.Empty;
		// On a full tie the character enumerated first by the dictionary is kept.
		foreach (string element in pd.characterDataDict.Keys)
		{
			// The current character is never a candidate.
			if (element.Equals(pd.currentCharacterName))
			{
				continue;
			}
			else if (string.IsNullOrEmpty(nextCharacter) ||
				     pd.characterDataDict[element].cdLevel > pd.characterDataDict[nextCharacter].cdLevel ||
			         (pd.characterDataDict[element].cdLevel == pd.characterDataDict[nextCharacter].cdLevel &&
			         pd.characterDataDict[element].cdExp > pd.characterDataDict[nextCharacter].cdExp))
			{
				// Becomes the new best candidate.
				nextCharacter = element;
			}
		}

		// Empty if no other character exists.
		return nextCharacter;
	}

	/// <summary>
	/// Returns the runner-up among the other characters by level, then experience. secondCharacter
	/// tracks the best so far and firstCharacter the runner-up. It returns empty with fewer than
	/// two other characters.
	/// </summary>
	private string GetSecondHighestNonUsedCharacter()
	{
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		string secondCharacter = string.Empty;
		string firstCharacter = string.Empty;
		// Walks all saved characters.
		foreach (string element in pd.characterDataDict.Keys)
		{
			if (element.Equals(pd.currentCharacterName))
			{
				continue;
			}
			else if (string.IsNullOrEmpty(secondCharacter))
			{
				// The first candidate starts as the best.
				secondCharacter = element;
			}
			else if (pd.characterDataDict[element].cdLevel > pd.characterDataDict[secondCharacter].cdLevel ||
			         (pd.characterDataDict[element].cdLevel == pd.characterDataDict[secondCharacter].cdLevel &&
			         pd.characterDataDict[element].cdExp > pd.characterDataDict[secondCharacter].cdExp))
			{
				// A new best pushes the old best down to runner-up.
				firstCharacter = secondCharacter;
				secondCharacter = element;
			}
			else if (string.IsNullOrEmpty(firstCharacter) ||
				     pd.characterDataDict[element].cdLevel > pd.characterDataDict[firstCharacter].cdLevel ||
				     (pd.characterDataDict[element].cdLevel == pd.characterDataDict[firstCharacter].cdLevel &&
				     pd.characterDataDict[element].cdExp > pd.characterDataDict[firstCharacter].cdExp))
			{
				// Otherwise the candidate can still replace the runner-up.
				firstCharacter = element;
			}
		}

		// The runner-up is returned.
		return firstCharacter;
	}
	
	/// <summary>
	/// Handles an inventory row released over the character. If its collider overlaps the left or
	/// right equip area, the matching item is invoked, which equips owned gear. The row always
	/// snaps back.
	/// </summary>
	public void CheckEquipInventoryItem(GameObject itemToEquip)
	{
		int indexToPlaceInventoryItem = -1;

		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		// The left area is tried first. The right one is only checked if the left gives no match.
		if (m_CharacterEquipmentSlotsLeft != null)
		{
			UnityEngine.BoxCollider charEquipLeftBC = m_CharacterEquipmentSlotsLeft.GetComponent<UnityEngine.BoxCollider>();
			if (charEquipLeftBC != null)
			{
				// Bounds are compared in world space.
				if (charEquipLeftBC.bounds.Intersects(itemToEquip.collider.bounds))
				{
					for (int counter = 0; counter < ich.CurrentCategory().FilteredWargear.Count; counter++)
					{
						if (ich.CurrentCategory().FilteredWargear[counter].name.Equals(itemToEquip.name))
						{
							indexToPlaceInventoryItem = counter;
							break;
						}
					}
				}
			}
		}
		// Falls back to the right equip area.
		if ((indexToPlaceInventoryItem == -1) && (m_CharacterEquipmentSlotsRight != null))
		{
			UnityEngine.BoxCollider charEquipRightBC = m_CharacterEquipmentSlotsRight.GetComponent<UnityEngine.BoxCollider>();
			if (charEquipRightBC != null)
			{
				if (charEquipRightBC.bounds.Intersects(itemToEquip.collider.bounds))
				{
					for (int counter = 0; counter < ich.CurrentCategory().FilteredWargear.Count; counter++)
					{
						if (ich.CurrentCategory().FilteredWargear[counter].name.Equals(itemToEquip.name))
						{
							indexToPlaceInventoryItem = counter;
							break;
						}
					}
				}
			}
		}
		
		// The match is by row name against the current category's wargear names.
		if (indexToPlaceInventoryItem != -1)
		{
			CommonInventoryManager.ItemStatus iis = ich.CurrentCategory().FilteredItemStatuses[indexToPlaceInventoryItem];

			// Invokes the status through the manager, which routes it by state.
			Singleton<CommonInventoryManager>.Instance.InvokeItem(iis);
		}
		
		// Return the dragged item to its original position
		InventoryItemModule iim = itemToEquip.GetComponent<InventoryItemModule>();
		// The row returns to its place whether or not anything was equipped.
		if (iim != null)
		{
			iim.ResetPosition();
		}
	}
	
	/// <summary>
	/// Upgrade button. An item already upgrading pays a premium skip to finish now. Any other item
	/// pays the regular upgrade price and starts upgrading, or offers premium when regular currency
	/// is short.
	/// </summary>
	public void UpgradeItem(GameObject itemUpdateButton)
	{
		// Onboarding is told the button was pressed before any checks.
		OnboardingManager.Instance.RunGearUpgradeButtonPressedEvent();

		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		int index = m_manager.GetCurrentItemIndex();
		List<GameObject> goList = ich.GetListOfICHObjects();
		InventoryItemModule iim = goList[index].GetComponent<InventoryItemModule>();
		Rules.Wargear item = m_manager.GetCurrentItem();
		// With no current item, the row is deselected and nothing is charged.
		if (item == null)
		{
			if (iim != null)
			{
				iim.SetItemSelected(false);
			}
			return;
		}
		
		CommonInventoryManager.ItemStatus itemStatus = m_manager.GetCurrentItemStatus();
		// Items at or above their maximum level cannot be upgraded.
		if (itemStatus.level >= itemStatus.maxLevel)
		{
			Rules.RulesManager.instance.GetByName<Rules.Popup>("alreadyMaximumRank", true).Execute(null, null, null);
			return;
		}
		
		// Cost record for the skip price.
		Rules.KeyValueData kvd = new Rules.KeyValueData("cost", "type");
		// Upgrading items offer a premium skip.
		if ((itemStatus.state == (int)CommonInventoryManager.InventoryStates.UpgradingOwned) ||
		    (itemStatus.state == (int)CommonInventoryManager.InventoryStates.UpgradingEquipped))
		{
			// only the amount of upgrade time is needed
			double itemUpgradeSeconds = GameLogicFunctions.GenerateUpgradeTime(ich.CurrentCategory().FilteredItemStatuses[index].level, item);
			// The skip price depends on the level and the remaining upgrade seconds.
			int itemUpgradeSkipCost = GameLogicFunctions.GenerateItemUpgradeSkipPrice(ich.CurrentCategory().FilteredItemStatuses[index].level, item, itemUpgradeSeconds);
			GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref kvd, itemUpgradeSkipCost);

			List<GameLogicFunctions.CostFailType> failedCostAttempts;
			if (GameLogicFunctions.CostCheck(kvd, out failedCostAttempts))
			{
				GameLogicFunctions.ApplyCosts(kvd);
				
				PlayerBarModule pbm = ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
				if (pbm != null)
				{
					pbm.RefreshPlayerStats();
				}
				
				// Moving TimeEnd to now makes the remaining time zero, so the Update loop finishes
				// the upgrade.
				itemStatus.TimeEnd = System.DateTime.Now;
				if (iim != null)
				{
					iim.SetItemUpgrading(true, itemStatus.TimeStart, itemStatus.TimeEnd);
				}
				
				// The upgrade panel is refilled with price, duration and rank.
				string upgradeToTimePrettyPrint = Rules.RulesManager.Instance().callbacks.GetDisplayNumber(GameLogicFunctions.GenerateItemUpgradePrice(itemStatus, item));
				uint currentTimeSinceUpgrade = (uint)Time.time;
				uint totalTimeUpgrade = (uint)itemUpgradeSeconds + currentTimeSinceUpgrade;
				int equivalentOldItemLevel = GameLogicFunctions.GenerateItemUpgradeRankValue(item, itemStatus);
				upgradeInfo.SetUpgradeInfo(upgradeToTimePrettyPrint, CampaignManager.GetTimeBetween(currentTimeSinceUpgrade, totalTimeUpgrade), equivalentOldItemLevel.ToString());

				CarnageAnalytics.GearUpgraded (Localytics.Instance, item, GameConst.CurrencyEnum.PREMIUM_CURRENCY, Convert.ToInt32(kvd[0].value));
			}
			else
			{
				GameLogicFunctions.ApplyCostFailPopups(failedCostAttempts);
			}
		}
		else
		{
			// The regular upgrade is priced in regular currency.
			Rules.KeyValueData hold = new Rules.KeyValueData("cost", "type");
			int upgradeCurrencyValue = GameLogicFunctions.GenerateItemUpgradePrice(itemStatus, item);
			GameLogicFunctions.AppendCurrencyToKeyValueData(ref hold, upgradeCurrencyValue);
			
			List<GameLogicFunctions.CostFailType> failedCostAttempts;
			if (GameLogicFunctions.CostCheck(hold, out failedCostAttempts))
			{
				CompleteTheUpgrade(item, hold, itemStatus);
			}
			else
			{
				// Online players get the premium upgrade offer. Offline players see the plain
				// shortage popups.
				if ((CarnageOnlineManager.FRSInstance.ServerConnected()) && (LandingScreenContext.IsConnectedToInternet()))
				{
					this.CannotAffordUpgradeConfirmation();
				}
				else
				{
					GameLogicFunctions.ApplyCostFailPopups(failedCostAttempts);
				}
			}
		}
	}

	/// <summary>
	/// True when the number of wargear entries tagged "characterPurchase" equals the character
	/// count.
	/// </summary>
	private bool HaveAllCharactersBeenPurchased()
	{
		List<Rules.Wargear> characterRules = Rules.RulesManager.Instance().GetAllOfType<Rules.Wargear>();
		
		List<Rules.Wargear> justCharacterRules = new List<Rules.Wargear>();
		foreach (Rules.Wargear cr in characterRules)
		{
			// Only entries carrying that tag are counted.
			if (cr.tags.Contains("characterPurchase"))
			{
				justCharacterRules.Add(cr);
			}
		}
		
		bool retValue = false;
		// The counts must be exactly equal.
		if (justCharacterRules.Count == IPlayerData.characterCount)
		{
			retValue = true;
		}

		return retValue;
	}

	/// <summary>
	/// Points the first portrait at its toggle. Outside a just-finished level it also sets up the
	/// second portrait and spawns the highest-ranked other character for it.
	/// </summary>
	private void SetupCharacterPotraits()
	{
		// The current character's portrait is always set.
		SetupCharacterPortrait("CharacterToggle", m_characterPortrait1);

		// Skipped right after a level, when the toggles are hidden.
		if (!GameManager.Instance.SessionData.levelResultsData.hasLevelStarted)
		{
			string nextHighestCharacter = GetHighestNonUsedCharacter();
			if (!string.IsNullOrEmpty(nextHighestCharacter))
			{
				SetupCharacterPortrait("CharacterToggle02", m_characterPortrait2);
				// The second model stands 100 units to the right of the main stand.
				SetupCharacterModel(nextHighestCharacter, ref m_characterModel2, new Vector3(m_playerModelPosition.transform.localPosition.x + 100, m_playerModelPosition.transform.localPosition.y, m_playerModelPosition.transform.localPosition.z));
			}
		}
	}

	/// <summary>
	/// Creates a render texture sized like the toggle's UITexture, shows it there, and has the
	/// portrait camera render into it.
	/// </summary>
	private void SetupCharacterPortrait(string characterToggle, Camera characterPortraitCamera)
	{
		UITexture texture = GetElement(characterToggle).GetComponentInChildren<UITexture>();
		// A new texture is created on every call.
		RenderTexture renderTexture = new RenderTexture(texture.width, texture.height, 1);
		texture.mainTexture = renderTexture;
		characterPortraitCamera.gameObject.SetActive(true);
		// The camera renders into the new texture.
		characterPortraitCamera.targetTexture = renderTexture;
	}

	/// <summary>
	/// Replaces characterModel with a new spawn of the named character. The model wears its
	/// creation loot, stands still, and plays the landing animation.
	/// </summary>
	private void SetupCharacterModel(string characterName, ref GameObject characterModel, Vector3 characterPosition)
	{
		Rules.Object charObj = Rules.RulesManager.Instance().GetByName<Rules.Object>(characterName, true);
		// The old model is destroyed at once, not at frame end, so only one model with this name
		// exists at a time.
		if (characterModel != null)
		{
			DestroyImmediate(characterModel);
		}
		// Spawned at the given position.
		characterModel = Utilities.WorldObjectHelpers.SpawnObject(null, characterName, charObj, new Vector3(characterPosition.x, characterPosition.y, characterPosition.z), new Quaternion(0f, 0f, 0f, 0f));
		if (characterModel != null)
		{
			// Rolls the character's creation loot once and equips it in place of whatever the
			// spawn carried.
			List<string> satchelList = charObj.lootOnCreation.Execute(1, charObj, null, 0);
			WargearManager characterWM = characterModel.GetComponent<WargearManager>();
			characterWM.ClearEquipment();
			characterWM.EquipWargear(satchelList, null);
			
			// Zero gravity and forward speed keep the model from falling or walking off its stand.
			characterModel.GetComponent<MovementController>().m_gravity = 0f;
			characterModel.GetComponent<MovementController>().m_constantForwardSpeed = 0f;
			
			// Team1 tag and a "model_<name>" name.
			characterModel.tag = Rules.AllegianceTeam.Team1.ToString();
			characterModel.name = "model_" + characterName;

			characterModel.GetComponent<CharacterManager>().BuildCombinedModel();

			characterModel.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", true);
			
			characterModel.SetActive(true);
		}
	}

	/// <summary>
	/// Maps a 0-based rarity index to its localized name. Values outside 0 to 4 return fixed
	/// English error text.
	/// </summary>
	private string GetRarityLevelText(int rarity)
	{
		string retValue = string.Empty;

		switch (rarity)
		{
			case 0:
			{
				retValue = LocManager.Instance.GetLocString("common_rarity_id");
				break;
			}
			case 1:
			{
				retValue = LocManager.Instance.GetLocString("superior_rarity_id");
				break;
			}
			case 2:
			{
				retValue = LocManager.Instance.GetLocString("rare_rarity_id");
				break;
			}
			case 3:
			{
				retValue = LocManager.Instance.GetLocString("epic_rarity_id");
				break;
			}
			case 4:
			{
				retValue = LocManager.Instance.GetLocString("mastercraft_rarity_id");
				break;
			}
			// Unmapped rarities fall through to the error text.
			default:
			{
				retValue = "Rarity Level Error";
				break;
			}
		}

		return retValue;
	}

	/// <summary>
	/// Called when a supply or mission cache trunk is opened. It empties the store grid at once and
	/// asks for a store rebuild, so the cache's items fill in slowly.
	/// </summary>
	public void SupplyCacheOpened()
	{
		// Makes AddItemsToStoreGrid add one row every 0.75 s.
		IsOpeningCache = true;

		// DestroyImmediate removes children right away, walking backwards so the indices stay
		// valid.
		for (int i = m_StoreGrid.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(m_StoreGrid.transform.GetChild(i).gameObject);
		}

		// The store rebuild is requested for LateUpdate.
		m_ShouldUpdateStoreComponentHandler = true;
	}

	/// <summary>
	/// Empty-cache button. When the character has no caches left it opens the purchase screen on
	/// the supply cache category. Otherwise it asks to confirm clearing the listed contents.
	/// </summary>
	public void ConfirmClearCurrentSupplyCache()
	{
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		// A character without a caches entry goes to the confirmation popup as well.
		if ((pd.supplyCaches.ContainsKey(IPlayerData.characterName)) && (pd.supplyCaches[IPlayerData.characterName].Count == 0))
		{
			// The purchase screen opens on the supply cache category.
			Singleton<GameManager>.Instance.SessionData.PurchaseScreenInitialCategory = "Supply Cache";
			Singleton<GameManager>.Instance.TransitionScene ("purchase_screen", false);
		}
		else
		{
			// OK runs ClearCurrentSupplyCache.
			Rules.Popup p = Rules.RulesManager.instance.GetByName<Rules.Popup>("clearCacheConfirm", true);
			p.Execute(null, null, null);
			PopupManager.Instance.okButtonClicked += ClearCurrentSupplyCache;
		}
	}

	/// <summary>
	/// Discards the listed supply cache contents and rebuilds the store grid.
	/// </summary>
	public void ClearCurrentSupplyCache()
	{
		// Clears popup button events first.
		PopupManager.Instance.ClearAllButtonEvent();
		InventoryComponentHandler ich = m_manager.GetCurrentInventoryComponentHandler();
		// With the store selected, the view falls back to character info first.
		if ((ich != null) && (ich.name.Equals("Store")))
		{
			SetContextCurrentItem(0, null);
		}

		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		// Clears the whole supplyCacheItems dictionary, which means the entries of every
		// character.
		pd.supplyCacheItems.Clear();

		InventoryComponentHandler storeICH = m_StoreGrid.GetComponent<InventoryComponentHandler>();
		// Rebuilds the store handler right away.
		m_manager.UpdateInventoryComponentHandler(storeICH);
	}

	/// <summary>
	/// Looks up a sound trigger by name and plays it.
	/// </summary>
	public void PlaySFX(string triggerString)
	{
		Rules.SFXTrigger trigger = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>(triggerString, true);
		Audio.AudioManager.Instance.PlaySFX(trigger);
	}

	/// <summary>
	/// Shows either the large continue button alone, or the small back button together with the
	/// empty-cache button.
	/// </summary>
	public void ShowFullContinueButton(bool shouldShow)
	{
		if (largeBackButton != null)
		{
			largeBackButton.SetActive(shouldShow);
		}
		if (emptyCacheButton != null)
		{
			emptyCacheButton.SetActive(!shouldShow);
		}
		if (smallBackButton != null)
		{
			smallBackButton.SetActive(!shouldShow);
		}
	}

	/// <summary>
	/// Saves the manager's current selection in statics so another script can restore it later
	/// through ResetToCurrentCachedItem. It does nothing if the manager does not exist.
	/// </summary>
	public static void CacheCurrentItem()
	{
		// Static access lets other scripts call this without an instance.
		if (Singleton<CommonInventoryManager>.Exists)
		{
			m_CacheCurrentItemIndex = Singleton<CommonInventoryManager>.Instance.GetCurrentItemIndex();
			m_CacheCurrentItemICH = Singleton<CommonInventoryManager>.Instance.GetCurrentInventoryComponentHandler();
		}
	}

	/// <summary>
	/// LateUpdate restores the cached selection on its next pass.
	/// </summary>
	public static void ResetToCurrentCachedItem()
	{
		m_ResetToCachedCurrentItem = true;
	}

	/// <summary>
	/// Update shows the character info panel on its next pass.
	/// </summary>
	public static void ShowPlayerAttributes()
	{
		if (!m_ShowPlayerAttributes)
		{
			m_ShowPlayerAttributes = true;
		}
	}

	/// <summary>
	/// Names of toggled description elements. Each name must match its element key exactly, because
	/// SetElementStatus looks elements up by the enum's ToString.
	/// </summary>
	public enum Elements
	{
		item_name,
		item_max_level,
		item_slotType,
		max_level_label,
		equipped_item_name,
		equipped_item_max_level,
		equipped_label,
		description_item_icon,
		description_item_icon_background,
		PanelBackground_rarity_color,
		PanelBackground_rarity_color2,
		forgingMeter,
		item_current_level
	}
}
