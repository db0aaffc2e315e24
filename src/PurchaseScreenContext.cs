/*
 * Runs a store screen built on NGUI. It fills a row of category buttons and a grid of item rows
 * from the shared inventory manager, and prices each item from app store product data or from its
 * premium or loot price. Purchases go either through the in-app purchase utility or straight out
 * of in-game currency. Start wires things up in order: inventory manager setup, the store-ready
 * callback, the item and populate callbacks, the 3D player model and portrait, and last the
 * category buttons. Clicks come back through UIEventTrigger and UIButtonMessage targets that the
 * populate methods point at this object, and OnDestroy saves player data and removes the
 * subscriptions Start added.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MoreInfo = CommonMoreInfoPopup;
using PopupInfo = TalviNia.PopupManager.PopupInfo;
#pragma warning disable 414
public partial class PurchaseScreenContext : TalviNia.CommonInventoryCallbacks
{
#region VARIABLES

	public UIScrollView CategoryPanel;
	/// <summary>
	/// Children are matched to inventory categories by position: child i stands for
	/// ich.categories[i] in PopulateCategoryComponent, CategorySelected and LateUpdate, so the two
	/// must stay in the same order.
	/// </summary>
	public UIGrid CategoryGrid;
	public GameObject CategoryPrefab;
	
	public UIScrollView AvailableItemsPanel;	
	/// <summary>
	/// Carries the InventoryComponentHandler used by most methods here, and its children are item
	/// rows that are reused by index when a category is repopulated.
	/// </summary>
	public UIGrid AvailableItemsGrid;
	public GameObject AvailableItemPrefab;

	public UILabel PurchaseScreenDescription;
	public GameObject LoadingIndicator;

	/// <summary>
	/// Indexed with the same i as ich.categories, so it needs at least as many entries as there are
	/// categories or PopulateCategoryComponent throws IndexOutOfRangeException.
	/// </summary>
	public string[] categoryLocIds;
	public Camera m_guiCamera;

	public PlayerBarModule PlayerCurrencyBar;

	private Rules.Object characterRulesObj;
	private TalviNia.StoreManager m_storeManager;
	/// <summary>
	/// Set in Start just before PopulateCategoryComponent so that only the first population styles
	/// child 0 as the active category; it is cleared there afterwards.
	/// </summary>
	private bool m_SetInitialCategoryButton = false;
	/// <summary>
	/// Becomes true when the GameManager announces a scene transition, after which
	/// OnInvokedPurchaseable ignores purchase requests.
	/// </summary>
	private bool m_ScreenExit = false;
	/// <summary>
	/// Lets LateUpdate apply a preselected category exactly once, on the first LateUpdate after
	/// Start.
	/// </summary>
	private bool CheckInitialCategory = true;

	/// <summary>
	/// The category last seen by the populate callback, a click or LateUpdate; StoreSetupComplete
	/// uses it to rebuild the grid when product details arrive after the screen is built.
	/// </summary>
	private TalviNia.InventoryCategory m_currentCategory;

	private GameObject m_InventoryPlayer = null;
	public GameObject m_playerModelPosition;
	public Camera m_playerPortraitCamera;
	public GameObject m_characterPortrait;

	public BoxCollider ItemsPanelCollider;

	/// <summary>
	/// Loaded from Resources in Start and stays null if the prefab or its component is missing;
	/// PopulateCommonInventoryComponent indexes it by rarity minus one.
	/// </summary>
	private RarityFrameColors rarityColors;

#endregion

	// Use this for initialization
	public override void Start () 
	{
		// Order matters below: the inventory manager is created and initialized before its events
		// are subscribed, and m_SetInitialCategoryButton is set before the closing
		// PopulateCategoryComponent call so the first button gets styled.
		base.Start();		

		if(LoadingIndicator)
		{
			// Hidden at start; it is shown only while an app-store purchase is pending and hidden
			// again in StorePurchaseCallback.
			LoadingIndicator.SetActive(false);
		}

		GameObject colorsObject = Resources.Load("Prefabs/RarityFrameColors") as GameObject;
		if(colorsObject != null)
		{
			rarityColors = colorsObject.GetComponent<RarityFrameColors>();
		}

		PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;

		// Init Inventory
		Singleton<TalviNia.CommonInventoryManager>.Create();
		// Passing this object as the callbacks implementation lets the manager call the overrides
		// below, along with the saved inventory list and purchase record it should start from.
		Singleton<TalviNia.CommonInventoryManager>.Instance.Initialize( this, null, IPlayerData.inventory, playerData.playerPurchases );

		// Prepopulation callbacks
		m_storeManager = Singleton<TalviNia.StoreManager>.Instance;

		// Make sure the InAppPurchaseUtility exists
		InAppPurchaseUtility util;
		// Reuses an existing purchase utility; otherwise one is created, initialized and kept
		// across scene loads with DontDestroyOnLoad.
		if( Singleton<InAppPurchaseUtility>.Exists )
		{
			util = Singleton<InAppPurchaseUtility>.Instance;
		}
		else
		{
			util = Singleton<InAppPurchaseUtility>.Create();
			Singleton<InAppPurchaseUtility>.Instance.Initialize();
			GameObject.DontDestroyOnLoad(Singleton<InAppPurchaseUtility>.Instance);
		}
		
		// If the store has already loaded, StoreSetupComplete runs now; otherwise it runs when
		// onSetupComplete fires, and OnDestroy removes that subscription.
		if( util.isLoaded )
		{
			StoreSetupComplete( Singleton<InAppPurchaseUtility>.Instance );
		}
		else
		{
			util.onSetupComplete += new InAppPurchaseUtility.InAppStoreEvent( StoreSetupComplete );
		}

		Singleton<TalviNia.CommonInventoryManager>.Instance.OnItemObtained += new TalviNia.CommonInventoryManager.ItemStatus.ItemStatusHandler( OnItemObtainedCallback );

		//---------------------------------------------------
		Singleton<TalviNia.CommonInventoryManager>.Instance.AssignICHPopulateCallback += new TalviNia.CommonInventoryManager.ICHPopupCallback( ICHPopulateCallback );
		m_SetInitialCategoryButton = true;

		m_InventoryPlayer = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		if (m_InventoryPlayer == null) //may be null if the session data was not set up yet
		{
			Singleton<GameManager>.Instance.SessionData.Initialize();
			m_InventoryPlayer = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		}

		// Player Model Position
		m_InventoryPlayer.GetComponent<CharacterManager>().BuildCombinedModel();
		// Runs after BuildCombinedModel so the assembled model is what gets moved to the marker
		// and switched on.
		PositionInventoryPlayer();

		m_InventoryPlayer.GetComponent<AnimationController>().ForceInput<bool>("LandingPage",true);

		// Character Portrait
		if(m_characterPortrait != null)
		{
			UITexture hero_portrait = m_characterPortrait.GetComponent<UITexture>();
			if(hero_portrait != null)
			{
				// One render texture, sized to the UITexture widget, is shared by the widget and
				// the portrait camera, so whatever that camera renders shows up in the UI.
				RenderTexture check = new RenderTexture(hero_portrait.width,hero_portrait.height,1);
				hero_portrait.mainTexture = check;
				m_playerPortraitCamera.targetTexture = check;
				// special lighting rig for character portrait, uses lots of new lights
				UnityEngine.Object lightRig = (Singleton<AssetManager>.Instance.GetAsset("wargear_LightingRig01", "LightingRigs/") as UnityEngine.Object);
				if( lightRig != null )
				{
					GameObject lightObject;
					lightObject = (UnityEngine.Object.Instantiate( lightRig ) as GameObject);
					lightObject.name = "LightingRig_character_select";
				}
			}
		}

		// The GUI camera's aspect ratio picks one of two clip layouts for the item panel; see
		// SetClippedGridSize.
		SetClippedGridSize(m_guiCamera.aspect);

		// Lets a scene change block further purchases through m_ScreenExit; OnDestroy
		// unsubscribes.
		Singleton<GameManager>.Instance.OnPreTransitionScene += transitionSceneEvent_OnPreTransitionScene;
		
		CarnageAnalytics.Screen(PelreTor.Localytics.Instance, "Store");
		// If either the pvp or the premium balance is 1,000,000 or more, all three balances
		// (premium, pvp, loot) are set to zero and saved right away; for example premium 999,999
		// with pvp 1,000,000 leaves premium, pvp and loot all at 0.
		if (playerData.pvpCurrency >= 1000000 || playerData.premiumCurrency >= 1000000)
		{
			playerData.premiumCurrency = playerData.pvpCurrency = playerData.loot = 0;
			Singleton<GameManager>.Instance.SavedData.SavePlayerData(true);
		}
		
			// Runs last, after m_SetInitialCategoryButton has been set, so the first category
			// button is styled.
			PopulateCategoryComponent();
		
	}

	/// <summary>
	/// Reached from Start or from onSetupComplete. If a category is already shown, its grid is
	/// rebuilt so cash items pick up the store's prices, and then any saved transactions are
	/// revalidated.
	/// </summary>
	void StoreSetupComplete( InAppPurchaseUtility inAppUtility )
	{
		// Re-populate current category if not null (in case app store visit was slow and we changed screens)
		if( m_currentCategory != null )
		{
			Debug.LogWarning( "[PurchaseScreenContext] App store returned product details after the screen was set up. Populate available items now!" );
			PopulateAvailableItemsComponent( m_currentCategory );
		}

		// Check for saved transactions that need to be finished
		CheckForUnfinishedTransactions();
	}

	/// <summary>
	/// Passes every obtained-item event on to the rules system as "item_obtained", with this
	/// GameObject as the source.
	/// </summary>
	private void OnItemObtainedCallback( TalviNia.CommonInventoryManager.ItemStatus item )
	{
		m_rulesHandle.FireEvent( "item_obtained", this.gameObject );
	}
	
	/// <summary>
	/// Needs m_InventoryPlayer and m_playerModelPosition set; Start fills the first before calling
	/// this.
	/// </summary>
	void PositionInventoryPlayer()
	{
		m_InventoryPlayer.transform.position = m_playerModelPosition.transform.position;
		m_InventoryPlayer.SetActive( true );
	}

	/// <summary>
	/// Escape goes back to the previous scene, but not while a level is loading, so a second
	/// transition is not started in the middle of one.
	/// </summary>
	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !Application.isLoadingLevel)
		{
			ReturnToScreenCallback();
		}

	}
	
	// Update is called once per frame
	public void LateUpdate () 
	{
		// Runs after Start has built the category buttons, and only on the first frame, because
		// CheckInitialCategory is cleared at the end whether or not a category was requested.
		if(CheckInitialCategory)
		{
			// The session value names a category to open on, matched by exact name. It is selected
			// only when both the server and internet checks pass; otherwise every button is left
			// showing its off state.
			if(!String.IsNullOrEmpty(Singleton<GameManager>.Instance.SessionData.PurchaseScreenInitialCategory))
			{
				TalviNia.InventoryComponentHandler ich = AvailableItemsGrid.GetComponent<TalviNia.InventoryComponentHandler>();
				ModuleContext gridContext = null;
				for(int i = 0; i < ich.categories.Length; ++i)
				{
					bool setCategoryToOn = false;
					if(CarnageOnlineManager.FRSInstance.ServerConnected()  && LandingScreenContext.IsConnectedToInternet() && ich.categories[i].name.Equals(Singleton<GameManager>.Instance.SessionData.PurchaseScreenInitialCategory))
					{
						m_currentCategory = ich.categories[i];
						Singleton<TalviNia.CommonInventoryManager>.Instance.SetCategory(i, ich);
						setCategoryToOn = true;
					}
					// Guards against fewer category buttons than categories; buttons past the
					// handler's category count are left as they are.
					if(CategoryGrid != null && i < CategoryGrid.transform.childCount)
					{
						gridContext = CategoryGrid.transform.GetChild(i).gameObject.GetComponent<ModuleContext>();
						if(gridContext != null)
						{
							GameObject categoryOn = gridContext.GetElement("BUTTON_ON", true);
							if(categoryOn != null)
							{
								categoryOn.SetActive(setCategoryToOn);
							}
							GameObject categoryOff = gridContext.GetElement("BUTTON_OFF", true);
							if(categoryOff != null)
							{
								categoryOff.SetActive(!setCategoryToOn);
							}
						}
					}
				}

				// Consumes the request so that coming back to this screen later does not reselect
				// that category.
				Singleton<GameManager>.Instance.SessionData.PurchaseScreenInitialCategory = string.Empty;
			}
			CheckInitialCategory = false;
		}
	}

	private void transitionSceneEvent_OnPreTransitionScene()
	{
		m_ScreenExit = true;
	}

	void OnDestroy()
	{
		// Saves player data whenever the screen goes away, including after purchases made with
		// in-game currency.
		Singleton<GameManager>.Instance.SavedData.SavePlayerData(true);

		if( Singleton<InAppPurchaseUtility>.Exists )
		{
			// Removing a newly built delegate still detaches the handler, because C# delegate
			// equality compares target and method.
			Singleton<InAppPurchaseUtility>.Instance.onSetupComplete -= new InAppPurchaseUtility.InAppStoreEvent( StoreSetupComplete ) ;
		}

		if( Singleton<GameManager>.Exists )
		{
			Singleton<GameManager>.Instance.OnPreTransitionScene -= transitionSceneEvent_OnPreTransitionScene;
		}

	}

#region CHECK TRANSACTIONS

	/// <summary>
	/// Passes RevalidationComplete as the callback, so each finished revalidation calls back here
	/// and checks again. The chain stops when the stored transaction data returns false.
	/// </summary>
	void CheckForUnfinishedTransactions()
	{
		// if transactions list has entries
		if( Singleton<GameManager>.Instance.SavedData.StoredTransactionData.CheckForUnfinishedTransactions( RevalidationComplete ) == false )
		{
			// All done or no transactions are left in queue
			Debug.Log( "[PurchaseScreenContext] No more transactions to finish" );
		}
	}

	void RevalidationComplete()
	{
		Debug.Log( "[PurchaseScreenContext] Transaction revalidation complete" );
		CheckForUnfinishedTransactions();
	}

#endregion

#region IVC OVERRIDES

	public override TalviNia.CommonInventoryManager GetInventoryManager()
	{
		return Singleton<TalviNia.CommonInventoryManager>.Instance;
	}

	/// <summary>
	/// Only the Purchaseable state is registered, and DetermineItemStatuses gives every item that
	/// state, so selecting or invoking an item on this screen is routed to the two handlers below.
	/// </summary>
	public override Dictionary<TalviNia.CommonInventoryManager.InventoryStates, TalviNia.CommonInventoryManager.ItemStateInfo> GetItemStateInfo()
	{
		Dictionary<TalviNia.CommonInventoryManager.InventoryStates, TalviNia.CommonInventoryManager.ItemStateInfo> stateInfo = new Dictionary<TalviNia.CommonInventoryManager.InventoryStates, TalviNia.CommonInventoryManager.ItemStateInfo>();

		TalviNia.CommonInventoryManager.ItemStateInfo purchaseable = new TalviNia.CommonInventoryManager.ItemStateInfo();
		purchaseable.name = TalviNia.CommonInventoryManager.InventoryStates.Purchaseable;
		purchaseable.OnSelected += new TalviNia.CommonInventoryManager.ItemStateInfo.ItemStateHandler( OnSelectedPurchaseable );
		purchaseable.OnInvoked += new TalviNia.CommonInventoryManager.ItemStateInfo.ItemStateHandler( OnInvokedPurchaseable );
		stateInfo.Add( TalviNia.CommonInventoryManager.InventoryStates.Purchaseable, purchaseable );

		return stateInfo;
	}
	
#endregion

#region INVENTORY STATE METHODS

	/// <summary>
	/// Hides every element named in the Elements enum, then shows the ones listed; null shows none.
	/// It relies on GetElement finding an element for every enum name.
	/// </summary>
	void SetElementStatus(Elements[] elementsToShow)
	{
		// disable all inventory elements
		foreach(Elements element in Utilities.EnumHelper.EnumToList<Elements>())
		{
			GameObject obj = GetElement(element.ToString());
			obj.SetActive(false);
		}

		if(elementsToShow != null)
		{
			// show the intended elements
			foreach(Elements element in elementsToShow)
			{
				GameObject obj = GetElement(element.ToString());
				obj.SetActive(true);
			}
		}
	}
	
	void OnSelectedPurchaseable()
	{
		TalviNia.CommonInventoryManager im = Singleton<TalviNia.CommonInventoryManager>.Instance;
		Rules.Wargear item = im.GetCurrentItem();
		if( item.cashprice != 0 )
		{
			// [PurchaseScreenContext] NOTE: This is only needed if we want to send a message / update UI for the iap utility on o/OSI if the product details come back later on!
			TalviNia.StoreManager.StoreProduct product = m_storeManager.GetProductInfo( item.name );
		}
	}

	/// <summary>
	/// Runs when the inventory manager invokes a purchaseable item, for example through BuyItem.
	/// Items with a cash price go to the app store; the rest are paid for with premium currency or
	/// loot.
	/// </summary>
	void OnInvokedPurchaseable()
	{
		if (!m_ScreenExit)
		{
			// Get the current item
			TalviNia.CommonInventoryManager im = Singleton<TalviNia.CommonInventoryManager>.Instance;
			Rules.Wargear item = im.GetCurrentItem();

			// Purchase cash item
			if( item.cashprice != 0 )
			{	
				// An app-store purchase needs the store loaded, the game server connected and
				// internet access; if any one is missing, the "connectionRequired" popup is shown.
				if (!Singleton<InAppPurchaseUtility>.Instance.isLoaded ||
					!CarnageOnlineManager.FRSInstance.ServerConnected() || !LandingScreenContext.IsConnectedToInternet())
				{
					Rules.RulesManager.instance.GetByName<Rules.Popup>("connectionRequired").Execute(null, null, null);
				}
				else
				{
					if(LoadingIndicator != null)
					{
						LoadingIndicator.SetActive(true);
					}
					// Buy through the app store
					TalviNia.StoreManager.StoreProduct product = m_storeManager.GetProductInfo( item.name );
					// Product details are only logged; PurchaseItem gets the wargear item itself.
					if( product != null )
					{
						Debug.Log( "[PurchaseScreenContext] Purchasing Start: " +
								   "ID: " + product.identifier + 
								   " CurrencyCode: " + product.currencyCode + 
								   " Price: " + product.price + " Cost: " + product.cost );
					}
					
					// The result arrives in StorePurchaseCallback, which hides the loading
					// indicator again.
					Singleton<InAppPurchaseUtility>.Instance.PurchaseItem( item, StorePurchaseCallback );
				}
			}
			else
			{
				// Use Premium 
				Rules.KeyValueData costData = new Rules.KeyValueData( "cost", "type" );
				// A premium price wins over a loot price; an item with neither is ignored with no
				// popup. Either way, costData ends up with the one cost entry appended here.
				if( item.premiumprice != 0 )
				{
					GameLogicFunctions.AppendPremiumCurrencyToKeyValueData( ref costData, item.premiumprice );
	
				}
				else if( item.lootprice != 0)
				{
					GameLogicFunctions.AppendCurrencyToKeyValueData(ref costData, item.lootprice);
				}
				else
				{
					return;
				}
	
				// The item's localized name becomes the extra line in the success popup.
				string popupBody = TalviNia.LocManager.Instance.GetLocString( item.locName.id );
		 		List<GameLogicFunctions.CostFailType> failureResults;
		 		// On failure, failureResults carries the reasons that ApplyCostFailPopups turns
		 		// into popups.
		 		bool enoughFunds = GameLogicFunctions.CostCheck( costData, out failureResults ); 
		 		if( enoughFunds )
		 		{
		 			// Succeed transaction
		 			GameLogicFunctions.ApplyCosts( costData );
	
					// Refresh purchase currency display
					PlayerBarModule purchaseCurrencyBar = ModuleContext.GetModule<PlayerBarModule>("PlayerBar");
					if( purchaseCurrencyBar != null )
					{
						purchaseCurrencyBar.RefreshPlayerStats();
					}
	
					// Update owned items
					SupplyCache.SupplyCacheType cacheType = SupplyCache.GetCacheTypeByWargearName( item.name );
					// The wargear name is mapped to a supply cache type, which is added to the
					// saved player data.
					Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.AddSupplyCache( cacheType );

					// Play purchase sound
					Rules.SFXTrigger buyCacheSFX = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>("buy_cache");
					Singleton<Audio.AudioManager>.Instance.PlaySFX( buyCacheSFX, null, null, null );
	
					// show the purchase result popup with the item name
					PurchaseResultsPopup(TalviNia.LocManager.Instance.GetLocString("transaction_successful_id"), TalviNia.LocManager.Instance.GetLocString("transaction_successful_body_id"),
                        popupBody, item.icon);
                    // The amount reported comes from costData[0], the single cost entry appended
                    // above, and the currency type follows which price was used.
                    if (item.lootprice != 0)
                    {
                        CarnageAnalytics.GearPurchased(PelreTor.Localytics.Instance, item, GameConst.CurrencyEnum.CURRENCY, Convert.ToInt32(costData[0].value));
                    }
                    else
                    {
                        CarnageAnalytics.GearPurchased(PelreTor.Localytics.Instance, item, GameConst.CurrencyEnum.PREMIUM_CURRENCY, Convert.ToInt32(costData[0].value));
                    }
                }
                else
                {
                    GameLogicFunctions.ApplyCostFailPopups(failureResults);
                }
            }
		}
	}

	/// <summary>
	/// Plays the purchase sound and hides the indicator whatever the response value is.
	/// </summary>
	void StorePurchaseCallback( string uniqueid, TalviNia.StoreManager.PurchaseState response )
	{
		Rules.SFXTrigger buyCacheSFX = Rules.RulesManager.Instance().GetByName<Rules.SFXTrigger>("buy_cache");
		Singleton<Audio.AudioManager>.Instance.PlaySFX( buyCacheSFX, null, null, null );

		if(LoadingIndicator != null)
		{
			LoadingIndicator.SetActive(false);
		}
	}

	public override bool ProcessInventoryHandlerGameSide(TalviNia.InventoryComponentHandler ich)
	{
		return false;
	}
	
	#endregion
	
	#region OVERRIDABLE METHODS

	/// <summary>
	/// Builds one Purchaseable status per available item, in the same order, with uses -1 and start
	/// and end times both set to now; for example 3 gear entries give 3 statuses. playerOwnedGear
	/// plays no part in the result.
	/// </summary>
	public override List<TalviNia.CommonInventoryManager.ItemStatus> DetermineItemStatuses(List<Rules.Wargear> availabelGear, List<TalviNia.CommonInventoryManager.ItemStatus> playerOwnedGear)
	{		
		List<TalviNia.CommonInventoryManager.ItemStatus> orderItems = new List<TalviNia.CommonInventoryManager.ItemStatus>();
		
		// Loop through all available items
		foreach(Rules.Wargear availItem in availabelGear)
		{
			TalviNia.CommonInventoryManager.ItemStatus itemStatus = new TalviNia.CommonInventoryManager.ItemStatus();
			itemStatus.name = availItem.name;
			itemStatus.TimeStart = DateTime.Now;
			itemStatus.TimeEnd = DateTime.Now;
			itemStatus.uses = -1;
			itemStatus.state = (int)TalviNia.CommonInventoryManager.InventoryStates.Purchaseable;
			orderItems.Add( itemStatus );
		}
		
		return orderItems;
	}
	
	/// <summary>
	/// Scans from the end and returns the highest index whose state is Equipped, or 0 if none is;
	/// for example states [Equipped, Purchaseable, Equipped] give 2, and an empty list gives 0.
	/// </summary>
	public override int DetermineCurrentItem(List<TalviNia.CommonInventoryManager.ItemStatus> items)
	{
		for(int i = items.Count - 1; i > -1; --i)
		{
			TalviNia.CommonInventoryManager.ItemStatus item = items[i];
			{
				if(item.state == (int)TalviNia.CommonInventoryManager.InventoryStates.Equipped)
				{
					return i;
				}
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Stores the gear list in IPlayerData.inventory and the purchases on the player data, then
	/// serializes the whole player data object to PersistentPlayerData.dat under the persistence
	/// path.
	/// </summary>
	public override void SavePlayerGearAndPurchases(List<TalviNia.CommonInventoryManager.ItemStatus> playerGear, Dictionary<string, TalviNia.CommonInventoryManager.Purchases> playerPurchases)
	{
		PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		IPlayerData.inventory = playerGear;
		playerData.playerPurchases = playerPurchases;
		
		TalviNia.PersistenceManager.Instance.SaveObject(TalviNia.PersistenceManager.Instance.GetPath()+"PersistentPlayerData.dat",playerData);
	}
	
	public override void RefreshItemStatuses()
	{
		// Nothing needed here since this order is built during Population call.
	}
	
	public override void PopulateAttributes(List<TalviNia.CommonInventoryManager.Attribute> attributes)
	{
		//this context has no attributes to populate
	}
	
	public override List<TalviNia.CommonInventoryManager.Attribute> GetCharacterAttributesToManage()
	{
		//no attributes associated with this inventory screen
		return null;
	}
	
	public override void RefreshModel()
	{
		// Noop here.
	} 
	
	#endregion
	
	#region USER INPUT
	
	/// <summary>
	/// Called from a category button's UIEventTrigger, whose target PopulateCategoryComponent
	/// points here; UIEventTrigger.current identifies which button was clicked. Its child index is
	/// passed to SetCategory, which relies on buttons and categories being in the same order.
	/// </summary>
	public void CategorySelected()
	{
		GameObject category = UIEventTrigger.current.gameObject;		
		TalviNia.InventoryComponentHandler ich = AvailableItemsGrid.GetComponent<TalviNia.InventoryComponentHandler>();
		
		for(int i = 0; i < CategoryGrid.transform.childCount; ++i)
		{
			GameObject obj = CategoryGrid.transform.GetChild(i).gameObject;
			bool LockTextEnabled = false;
			if(obj == category)
			{
				Singleton<TalviNia.CommonInventoryManager>.Instance.SetCategory(i, ich);
				LockTextEnabled = true;
			}
			else
			{
				ButtonSpriteController bsc = CategoryGrid.transform.GetChild(i).gameObject.GetComponent<ButtonSpriteController>();
				if(bsc != null)
				{
					bsc.SetButtonSpriteState(ButtonSpriteState.DEFAULT);
				}
			}

			ModuleContext mc = obj.GetComponentInChildren<ModuleContext>();
			if(mc != null)
			{
				// When offline, even the clicked button shows its off state, although SetCategory
				// has already run for it.
				if(CarnageOnlineManager.FRSInstance.ServerConnected() == false || LandingScreenContext.IsConnectedToInternet() == false)
				{
					LockTextEnabled = false;
				}

				GameObject categoryOn = mc.GetElement("BUTTON_ON", true);
				if(categoryOn != null)
				{
					categoryOn.SetActive(LockTextEnabled);
				}
				GameObject categoryOff = mc.GetElement("BUTTON_OFF", true);
				if(categoryOff != null)
				{
					categoryOff.SetActive(!LockTextEnabled);
				}
			}
		}

		if(ich != null)
		{
			// Clears every item row's highlight, since the grid now shows a different category.
			foreach(GameObject ichObj in ich.GetListOfICHObjects())
			{
				ModuleContext itemGridContext = ichObj.GetComponentInChildren<ModuleContext>();
				if(itemGridContext != null)
				{
					GameObject normalState = itemGridContext.GetElement("NORMAL_STATE", true);
					if(normalState != null)
					{
						normalState.SetActive(true);
					}
					GameObject selectedState = itemGridContext.GetElement("SELECTED_STATE", true);
					if(selectedState != null)
					{
						selectedState.SetActive(false);
					}
				}
			}
		}

		// The "Supply Cache" category gets its own description text; every other category gets the
		// general one.
		m_currentCategory = ich.CurrentCategory();
		if(PurchaseScreenDescription != null)
		{
			if(m_currentCategory.name.Equals("Supply Cache"))
				PurchaseScreenDescription.text = TalviNia.LocManager.Instance.GetLocString("supply_cache_desc");
			else
				PurchaseScreenDescription.text = TalviNia.LocManager.Instance.GetLocString("purchaseMiddle_id");
		}

	}
	
	/// <summary>
	/// Called with an item row (a child of the handler's grid). Exactly that row shows
	/// SELECTED_STATE and every other row shows NORMAL_STATE.
	/// </summary>
	public void ItemSelected( GameObject button )
	{
		TalviNia.InventoryComponentHandler ich = button.transform.parent.GetComponent<TalviNia.InventoryComponentHandler>();
		if( ich != null )
		{
			// turn off all markers
			foreach(GameObject ichObj in ich.GetListOfICHObjects())
			{
				ModuleContext itemGridContext = ichObj.GetComponentInChildren<ModuleContext>();
				bool shouldMarkBeSelected = false;
				if(ichObj == button)
				{
					shouldMarkBeSelected = true;
					
					if(PurchaseScreenDescription != null && m_currentCategory.name.Equals("Supply Cache"))
					{
						// Row names are written as index_name by PopulateCommonInventoryComponent;
						// Substring(2) drops the first two characters, so "3_X" becomes "X".
						Rules.Wargear itemDetails = Rules.RulesManager.Instance().GetByName<Rules.Wargear>(button.name.Substring(2));
						if(itemDetails != null && itemDetails.locDescription != null)
							PurchaseScreenDescription.text =  TalviNia.LocManager.Instance.GetLocString(itemDetails.locDescription.id);
					}
				}
				
				if(itemGridContext != null)
				{
					GameObject normalState = itemGridContext.GetElement("NORMAL_STATE", true);
					if(normalState != null)
					{
						normalState.SetActive(!shouldMarkBeSelected);
					}
					GameObject selectedState = itemGridContext.GetElement("SELECTED_STATE", true);
					if(selectedState != null)
					{
						selectedState.SetActive(shouldMarkBeSelected);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Called from a buy button inside an item row: the button's parent is the row and the row's
	/// parent holds the handler. The row is highlighted, its position among the handler's objects
	/// is found, and if it is not found nothing is invoked.
	/// </summary>
	public void BuyItem( GameObject button )
	{
		if(button != null)
		{
			ItemSelected( button.transform.parent.gameObject );
		}

		int index = -1;
		TalviNia.InventoryComponentHandler ich = button.transform.parent.parent.GetComponent<TalviNia.InventoryComponentHandler>();
		int ichIterator = 0;
		foreach(GameObject ichObj in ich.GetListOfICHObjects())
		{
			ModuleContext itemGridContext = ichObj.GetComponentInChildren<ModuleContext>();
			GameObject buyButton = itemGridContext.GetElement("BUY_BUTTON", true);
			if(ichObj == button.transform.parent.gameObject)
			{
				index = ichIterator;
				break;
			}
			ichIterator++;
		}

		if(index != -1)
		{
			// Sets the current item first, then invokes the filtered status at the same position
			// as the row; ichIterator equals index here because the loop breaks as soon as the row
			// is found.
			SetContextCurrentItem(index, ich); // if the equip button was called by a pawn then this update - since it's an event - happens correctly every time
			Singleton<TalviNia.CommonInventoryManager>.Instance.InvokeItem( ich.CurrentCategory().FilteredItemStatuses[ichIterator] );
		}
		
	}
	
	/// <summary>
	/// Records the category being populated, and hands PopulateAvailableItemsComponent as the
	/// populate callback only to the handler named "AvailableItems".
	/// </summary>
	private void ICHPopulateCallback( TalviNia.InventoryComponentHandler ich )
	{
		m_currentCategory = ich.CurrentCategory();
		switch( ich.name )
		{
		case "AvailableItems":
			ich.populateComponentCallback = new TalviNia.InventoryComponentHandler.PopulateComponentCallback( PopulateAvailableItemsComponent );
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Creates or reuses one button per category, labels it through categoryLocIds, and routes its
	/// click to this component; on the first call it also styles button 0 as selected.
	/// </summary>
	void PopulateCategoryComponent()
	{
		TalviNia.InventoryComponentHandler ich = AvailableItemsGrid.GetComponent<TalviNia.InventoryComponentHandler>();
		{
			for(int i= 0;i < ich.categories.Length; ++i)
			{
				GameObject categoryObj = null;
				if(CategoryGrid.gameObject.transform.childCount > i)
				{
					// this thing exists already so just use it
					categoryObj = CategoryGrid.gameObject.transform.GetChild(i).gameObject;
				}
				else
				{
					// doesn't exist yet so make it
					categoryObj = NGUITools.AddChild (CategoryGrid.gameObject.gameObject, CategoryPrefab ); 
				}

				ModuleContext context = categoryObj.GetComponentInChildren<ModuleContext>();
				if(context != null)
				{
					context.GetLabel("NAME_ON").text = TalviNia.LocManager.Instance.GetLocString(categoryLocIds[i]);
					context.GetLabel("NAME_OFF").text = TalviNia.LocManager.Instance.GetLocString(categoryLocIds[i]);
				}



				// make it active already if someone forgot
				categoryObj.SetActive(true);
				
				// route the category click event to this context
				UIEventTrigger eventListener = categoryObj.GetComponent<UIEventTrigger>();
				if(eventListener != null)
				{
					// Uses only the first onClick entry, so each category prefab needs at least
					// one.
					eventListener.onClick[0].target = this;
				}
			}

			if(m_SetInitialCategoryButton)
			{
				// Needs at least one category button to exist.
				ButtonSpriteController bsc = CategoryGrid.transform.GetChild(0).gameObject.GetComponent<ButtonSpriteController>();
				if(bsc != null)
				{
					// make the first button look active
					bsc.SetButtonSpriteState(ButtonSpriteState.ON);
				}

				// Only the BUTTON_ON element is changed here; BUTTON_OFF keeps whatever state the
				// prefab gave it.
				bool LockTextEnabled = true;
				if(CarnageOnlineManager.FRSInstance.ServerConnected() == false || LandingScreenContext.IsConnectedToInternet() == false)
				{
					LockTextEnabled = false;
				}

				ModuleContext mc = CategoryGrid.transform.GetChild(0).gameObject.GetComponentInChildren<ModuleContext>();
				if(mc != null)
				{
					GameObject categoryOn = mc.GetElement("BUTTON_ON", true);
					if(categoryOn != null)
					{
						categoryOn.SetActive(LockTextEnabled);
					}
				}

				m_SetInitialCategoryButton = false;
			}


		}
		CategoryGrid.Reposition();
		CategoryPanel.ResetPosition();
	}

	/// <summary>
	/// Makes the grid's children match the filtered wargear count, reusing existing rows by index
	/// and creating missing ones, then destroys any extra; for example 5 items with 8 existing
	/// children fills children 0–4 and destroys 5–7.
	/// </summary>
	public List<GameObject> PopulateAvailableItemsComponent( TalviNia.InventoryCategory currentCategory )
	{
		List<GameObject> goList = new List<GameObject>();

		for(int i = 0; i < currentCategory.FilteredWargear.Count; ++i)
		{
			PopulateCommonInventoryComponent(currentCategory, AvailableItemsGrid.gameObject, i, ref goList);
		}
		// destroy the extra
		for(int i = currentCategory.FilteredWargear.Count; i < AvailableItemsGrid.transform.childCount; ++i)
		{
			// Unity's Destroy takes effect at the end of the frame, not right away.
			Destroy(AvailableItemsGrid.transform.GetChild(i).gameObject);
		}
		
		AvailableItemsGrid.repositionNow = true;
		AvailableItemsGrid.Reposition();
		AvailableItemsPanel.ResetPosition();
		AvailableItemsPanel.RestrictWithinBounds ( true );

		return goList;
	}

	/// <summary>
	/// Fills the row at itemIndex, creating it from AvailableItemPrefab if the parent has too few
	/// children, and adds it to goList. The row is named index_name, which ItemSelected reads back.
	/// </summary>
	public void PopulateCommonInventoryComponent( TalviNia.InventoryCategory currentCategory, GameObject ichGameObject, int itemIndex, ref List<GameObject> goList )
	{
		GameObject iCH_item = null;
		if(ichGameObject.transform.childCount > itemIndex)
		{
			// this thing exists already so just use it
			iCH_item = ichGameObject.transform.GetChild(itemIndex).gameObject;
		}
		else
		{
			// doesn't exist yet so make it
			iCH_item = NGUITools.AddChild ( ichGameObject.gameObject, AvailableItemPrefab ); 
		}
		
		ModuleContext fos = iCH_item.GetComponentInChildren<ModuleContext>();
		if(fos != null)
		{
			iCH_item.name = itemIndex.ToString() + "_" + currentCategory.FilteredWargear[itemIndex].name; //this should be more or less consistent
			Rules.Wargear itemWargear = currentCategory.FilteredWargear[itemIndex];
			fos.GetElement<UISprite>("ICON").spriteName = currentCategory.FilteredWargear[itemIndex].icon;

			string itemPrice;
			// Price precedence: a cash price shows the store's price text, or "price unavailable"
			// while product info is missing; otherwise the premium price, then the loot price, and
			// otherwise a fixed placeholder text.
			if( itemWargear.cashprice != 0 )
			{
				// get the item cost and price from the store manager
				TalviNia.StoreManager.StoreProduct prod = null;
				prod = m_storeManager.GetProductInfo( currentCategory.FilteredWargear[itemIndex].name );
				if( prod == null )
				{
					itemPrice = TalviNia.LocManager.Instance.GetLocString("price_unavailable_id");
				}
				else
				{
					itemPrice = prod.price;
				}

			}
			else if( itemWargear.premiumprice != 0 )
			{
				itemPrice = itemWargear.premiumprice.ToString();
			}
			else if( itemWargear.lootprice != 0 )
			{
				itemPrice = itemWargear.lootprice.ToString();
			}
			else
			{
				itemPrice = "add pvp";
			}

			// set the name text and color based on the item value or its rarity
			if (currentCategory.FilteredWargear[itemIndex].value > 0.0f)
			{
				// Items with a positive value show that value followed by the upper-cased hard
				// currency name in white, and use the COST label in place of CURRENCY_COST.
				string text = currentCategory.FilteredWargear[itemIndex].value.ToString() + " ";
				UILabel nameLabel = fos.GetLabel("NAME");
				nameLabel.color = Color.white;
				nameLabel.text = text + TalviNia.LocManager.Instance.GetLocString("hard_currency_id").ToUpper();

				GameObject costElem = fos.GetElement("COST", true);
				if(costElem != null)
				{
					costElem.SetActive(true);
					fos.GetLabel("COST").text = itemPrice;
				}
				
				GameObject currencyElem = fos.GetElement("CURRENCY_COST", true);
				if(currencyElem != null)
				{
					currencyElem.SetActive(false);
				}

			}
			else
			{
				UILabel nameLabel = fos.GetLabel("NAME");
				if(nameLabel != null)
				{
					nameLabel.text = TalviNia.LocManager.Instance.GetLocString(currentCategory.FilteredWargear[itemIndex].locRarity.id).ToUpper();
					// Rarity is 1-based here: rarity 3 picks nameColorEntries[2]. Rarity 0, or a
					// rarity past the end of the table, falls back to white.
					int index = currentCategory.FilteredWargear[itemIndex].rarity - 1;
					Color pickColor = Color.white;
					if(rarityColors.nameColorEntries.Length > index && index >= 0)
					{
						pickColor = rarityColors.nameColorEntries[index].color;
					}
					nameLabel.color = pickColor;
				}

				// show the currency cost and hide the regular cost
				GameObject currencyElem = fos.GetElement("CURRENCY_COST", true);
				if(currencyElem != null)
				{
					currencyElem.SetActive(true);
					UILabel label = currencyElem.GetComponentInChildren<UILabel>();
					if(label != null)
					{
						label.text = itemPrice;
					}
				}
				GameObject costElem = fos.GetElement("COST", true);
				if(costElem != null)
				{
					costElem.SetActive(false);
				}
			}

		}

		// WARNING!!!  Make sure that no other NGUI components live in the same go or else they might get their message set as well!!
		UIButtonMessage[] allButtons = iCH_item.GetComponentsInChildren<UIButtonMessage> (true);
		// Every UIButtonMessage in the row, including inactive ones, is pointed at this object so
		// that ItemSelected and BuyItem receive the row's clicks.
		for( int i = 0; i < allButtons.Length; ++i )
		{
			allButtons[i].target = this.gameObject;
		}

		goList.Add (  iCH_item );
		iCH_item.SetActive(true);
	}
	
	#endregion
	
	// SPECIFIC METHODS FOR GAMESIDE DEVELOPMENT OF IVC
	
	public void SetContextCurrentItem(int item, TalviNia.InventoryComponentHandler ich)
	{
		Singleton<TalviNia.CommonInventoryManager>.Instance.SetCurrentItem(item, ich, false);
	}
	
	/// <summary>
	/// Records the current level progress as the last viewed gear tier, saves, and goes back to the
	/// previous scene; Escape in Update also comes here.
	/// </summary>
	public void ReturnToScreenCallback()
	{
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastViewedGearTier = Singleton<GameManager>.Instance.SavedData.LevelProgress();
		Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
		Singleton<GameManager>.Instance.TransitionToPreviousScene(false);
	}

	/// <summary>
	/// Chooses between two fixed clip rectangles and collider sizes for the item panel by aspect
	/// ratio; for example 16:9 (about 1.78) gets the wider set and 4:3 (about 1.33) the narrower
	/// one.
	/// </summary>
	private void SetClippedGridSize(float aspectRatio)
	{
		UIPanel panel = AvailableItemsGrid.transform.parent.gameObject.GetComponent<UIPanel>();
		if(panel != null)
		{
			if(aspectRatio > 1.7f)
			{
				panel.clipRange = new Vector4(935, -402.4f, 1850, 844);

			}
			else
			{
				panel.clipRange = new Vector4(775, -402.4f, 1500, 844);
			}
		}
		if(ItemsPanelCollider != null)
		{
			if(aspectRatio > 1.7f)
			{
				ItemsPanelCollider.size = new Vector3(1.3f, 1.0f, 0.0f);
				ItemsPanelCollider.center = new Vector3(0.65f, -0.5f, -0.25f);
			}
			else
			{
				ItemsPanelCollider.size = new Vector3(1.05f, 1.0f, 0.0f);
				ItemsPanelCollider.center = new Vector3(0.525f, -0.5f, -0.25f);
			}
		}
	}

	/// <summary>
	/// Builds a "purchase_results" popup with OK and Cancel buttons and the item's icon, and queues
	/// it with the popup manager.
	/// </summary>
	private void PurchaseResultsPopup(string title, string description, string extrainfo, string icon)
	{
		PopupInfo PopInfo = new PopupInfo( "purchase_results", title, description, extrainfo,
			2, 2, false, false, true, -1.0f, -1.0f, String.Empty, "loc_id",
			TalviNia.PopupManager.ButtonsEnabled.OK_CANCEL, icon, null, -1.0f);
		
		TalviNia.PopupManager.Instance.RequestPopup(PopInfo);
	}
}
