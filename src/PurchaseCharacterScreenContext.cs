/*
 * Drives a character-select store: a scrolled grid of character cards, each showing a live model
 * rendered into its own texture. Start creates the CommonInventoryManager singleton with this
 * object as its callbacks, and hooks grid population and centring events. The manager then gets
 * item statuses from DetermineItemStatuses, which marks every available character Purchaseable,
 * and fills the "CharacterStore" handler through PopulateAvailableItemsComponent. When centring
 * finishes, the centred card becomes the current item, and an owned character becomes the current
 * character. Unlock buttons reach PurchaseCharacter, which invokes the item; OnInvokedPurchaseable
 * then checks the cost and records the purchase.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Rules;
using TalviNia;
using Utilities;

public class PurchaseCharacterScreenContext : CommonInventoryCallbacks 
{
	//grid pos
	public	UIGrid					m_StoreGrid;
	/// <summary>
	/// Public, but Start overwrites it with the UICenterOnChild on the store grid.
	/// </summary>
	public	UICenterOnChild			centerGrid;
	public	GameObject				m_StoreCharacterPrefab;
	public	UILabel					currentCharacterDescription;
	public	GameObject				m_selectedItemButton;

	/// <summary>
	/// SetElementStatus passes each value's ToString to GetElement, so these names must match
	/// element names.
	/// </summary>
	public	enum Elements { item_name, item_description } 
	
	private CommonInventoryManager	m_manager;
	
	/// <summary>
	/// These flags are set during Start or population and consumed once in LateUpdate, so the grid
	/// layout runs after that frame's other work.
	/// </summary>
	private bool					m_ShouldRepositionGrid			= false;
	private bool					m_RecenterGrid					= false;
	/// <summary>
	/// True until the first PopulateAvailableItemsComponent pass. Only on that pass are render
	/// textures, cameras and models created and the initial scroll offset applied.
	/// </summary>
	private bool					m_InitialSetup					= true;

	private static	Dictionary<string, int>	aid;
	
	#region Mono Methods		
	public override void Start()
	{
		base.Start();

		// Create must run before Instance is used. Initialize receives this object as callbacks,
		// the player inventory and the saved purchases.
		Singleton<CommonInventoryManager>.Create();
		Singleton<CommonInventoryManager>.Instance.Initialize( this, null, IPlayerData.inventory, GameManager.Instance.SavedData.PersistentPlayerData.playerPurchases );
		
		m_manager							= Singleton<CommonInventoryManager>.Instance;
		
		//the inventory manager needs to know when an item was obtained
		m_manager.OnItemObtained			+= OnItemObtainedCallback;
		
		// Lets ICHPopulateCallback assign a populate callback to each handler by name.
		m_manager.AssignICHPopulateCallback += ICHPopulateCallback; 
		
		centerGrid							= m_StoreGrid.gameObject.GetComponent<UICenterOnChild>();
		if(centerGrid != null)
		{
			// Each finished centring selects the centred card through FinishedCentering.
			centerGrid.onFinished			+= FinishedCentering;
		}
		// Requests a recentre on the next LateUpdate.
		m_RecenterGrid						= true;

		// The lighting rig is instantiated only if the asset loads, and renamed.
		UnityEngine.Object lightingRig		= Singleton<AssetManager>.Instance.GetAsset("wargear_LightingRig01", "LightingRigs/");
		if(lightingRig != null)
		{
			GameObject newLightingRig		= (UnityEngine.Object.Instantiate(lightingRig) as GameObject);
			newLightingRig.name				= "LightingRig_character_select";
		}

		//analytics
		CarnageAnalytics.Screen (PelreTor.Localytics.Instance, "Character Selection");
	}

	private void OnItemObtainedCallback( CommonInventoryManager.ItemStatus item )
	{
		m_rulesHandle.FireEvent( "item_obtained", this.gameObject );
	}

	public void Update()
	{
		// Nothing runs until Start has assigned the manager.
		if(m_manager == null)
		{
			return;
		}

		// The manager refreshes item statuses every frame.
		m_manager.UpdateInventoryStatuses();

		if( Input.GetKeyDown( KeyCode.Escape ) && !Application.isLoadingLevel)
		{
			ReturnToPreviousScreen();
		}
	}
	
	public void LateUpdate()
	{
		//we need to refresh this after most of the layout work is done in NGUI - this seemed to do the trick
		if(m_ShouldRepositionGrid)
		{
			m_ShouldRepositionGrid = false;
		
			m_StoreGrid.Reposition();
			
		}

		if(m_RecenterGrid)
		{
			m_RecenterGrid = false;
			if(centerGrid != null)
			{
				centerGrid.Recenter();
			}
		}

	}	
	#endregion
	
	#region Inventory Manager Callbacks
	public override CommonInventoryManager GetInventoryManager()
	{
		return m_manager;
	}
	
	/// <summary>
	/// Only the Purchaseable state gets an entry, so invoking an item only has an effect here when
	/// it is in that state.
	/// </summary>
	public override Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo> GetItemStateInfo()
	{
		Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo> infoDict  =
			new Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo>();
		
		CommonInventoryManager.ItemStateInfo currentPurchaseStateInfo = new CommonInventoryManager.ItemStateInfo();
		currentPurchaseStateInfo.name = CommonInventoryManager.InventoryStates.Purchaseable;		
		currentPurchaseStateInfo.OnInvoked += OnInvokedPurchaseable;
		
		infoDict.Add( CommonInventoryManager.InventoryStates.Purchaseable, currentPurchaseStateInfo );
		
		return infoDict;
	}
	
	/// <summary>
	/// Hides every Elements value first, then shows only those listed; null hides them all.
	/// </summary>
	void SetElementStatus(Elements[] elementsToShow)
	{
		foreach(Elements element in EnumHelper.EnumToList<Elements>())
		{
			GetElement(element.ToString()).SetActive(false);
		}
		
		if(elementsToShow != null)
		{
			foreach(Elements element in elementsToShow)
			{
				GetElement(element.ToString()).SetActive(true);
			}
		}
	}
	
	public void ReturnToPreviousScreen()
	{
		//we need to save all our player data and inventory status first
		GameManager.Instance.SavedData.SavePlayerData();
		// Player data is saved before the scene changes.
		GameManager.Instance.TransitionToPreviousScene();
	}
	
	private void OnInvokedPurchaseable()
	{
		PlayerData playerData								= GameManager.Instance.SavedData.PersistentPlayerData;
		
		InventoryComponentHandler storeInventoryICH			= m_StoreGrid.GetComponent<InventoryComponentHandler>();
		
		Wargear currentWargear								= m_manager.GetCurrentItem();
		// The cost is built from the item's premium price. CostCheck fills temp with failure
		// reasons, which the else branch shows as popups.
		KeyValueData purchaseCosts							= new KeyValueData("cost", "type");
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref purchaseCosts, currentWargear.premiumprice);
		List<GameLogicFunctions.CostFailType> temp;
		if(GameLogicFunctions.CostCheck(purchaseCosts, out temp))
		{
			CommonInventoryManager.ItemStatus itemStatus				= m_manager.GetCurrentItemStatus();
			// The purchase is recorded and the character added and made current before the session
			// inventory player is switched, and only then are costs deducted.
			m_manager.UpdatePlayerPurchases( itemStatus.name, 1 );
			
			playerData.AddNewCharacter(itemStatus.name);	
			playerData.SwitchCurrentCharacter(itemStatus.name);
			GameManager.Instance.SessionData.SwitchInventoryPlayer( playerData.currentCharacterName );
			
			GameLogicFunctions.ApplyCosts(purchaseCosts);	
			
			// The player bar is refreshed only if that module exists.
			PlayerBarModule pbm				= ModuleContext.GetModule<PlayerBarModule>("PlayerBar", true);
			if(pbm != null)
			{
				pbm.RefreshPlayerStats();				
			}

			//tutorial event for unlocking Gear via any means
			OnboardingManager.Instance.UnlockCodex(itemStatus.name+"_codex");
			
			//analytics

			CarnageAnalytics.GearPurchased (PelreTor.Localytics.Instance, currentWargear, GameConst.CurrencyEnum.PREMIUM_CURRENCY, System.Convert.ToInt32(purchaseCosts[0].value));

		}
		else
		{
			GameLogicFunctions.ApplyCostFailPopups(temp);
		}
	}
	#endregion
	
	#region Inventory Manager Drive Callbacks
	
	#region ICH Status
	public override bool ProcessInventoryHandlerGameSide( InventoryComponentHandler ich )
	{
		return false;
	}
	
	#endregion
	#region Wargear & Attributes
	
	/// <summary>
	/// Every available item becomes a Purchaseable status with uses -1 and start and end set to
	/// now. Ownership is shown on the cards, not through these states.
	/// </summary>
	public override List<CommonInventoryManager.ItemStatus> DetermineItemStatuses(List<Wargear> availableGear, List<CommonInventoryManager.ItemStatus> playerOwnedGear  )
	{
		List<CommonInventoryManager.ItemStatus> itemStatuses = new List<CommonInventoryManager.ItemStatus>();

		foreach(Wargear wargear in availableGear)
		{
			CommonInventoryManager.ItemStatus itemStatus = new CommonInventoryManager.ItemStatus();
			itemStatus.name 		= wargear.name;
			itemStatus.TimeStart	= DateTime.Now;
			itemStatus.TimeEnd		= DateTime.Now;
			itemStatus.uses			= -1;
			itemStatus.state		= (int)CommonInventoryManager.InventoryStates.Purchaseable;
			itemStatuses.Add(itemStatus);
		}

		return itemStatuses;
	}
	/// <summary>
	/// Selection always starts at index 0.
	/// </summary>
	public override int DetermineCurrentItem(List<CommonInventoryManager.ItemStatus> items )
	{
		return 0;
	}
	
	/// <summary>
	/// Writes gear into IPlayerData.inventory and purchases into the saved player data, then saves
	/// that object to PersistentPlayerData.dat under the persistence path.
	/// </summary>
	public override void SavePlayerGearAndPurchases( List<CommonInventoryManager.ItemStatus> playerGear, Dictionary<string, CommonInventoryManager.Purchases> playerPurchases )
	{
		PlayerData playerData 			= GameManager.Instance.SavedData.PersistentPlayerData;
		IPlayerData.inventory 			= playerGear;
		playerData.playerPurchases 		= playerPurchases;
		
		PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath()+"PersistentPlayerData.dat", playerData);  
	}
	
	#endregion
	#region Refresh Callbacks
	
	public override void RefreshItemStatuses()
	{
		
	}
	
	public override void PopulateAttributes( List<CommonInventoryManager.Attribute> attributes )
	{
	}

	/// <summary>
	/// An empty list, so no character attributes are managed on this screen.
	/// </summary>
	public override List<CommonInventoryManager.Attribute> GetCharacterAttributesToManage()
	{
		return new List<CommonInventoryManager.Attribute>();
	}

	public override void RefreshModel()
	{
		
	}
	#endregion
	
	#endregion
	
	#region Helper Methods

	void ICHPopulateCallback(InventoryComponentHandler ich)
	{
		// Only the "CharacterStore" handler gets a populate callback; other handlers are left
		// unchanged.
		switch(ich.name)
		{
		case "CharacterStore":
			ich.populateComponentCallback = PopulateAvailableItemsComponent; 
			break;
		default:
			break;
		}
	}

	public List<GameObject> PopulateAvailableItemsComponent( InventoryCategory currentCategory )
	{
		// Stays 0 when the current character is not in the filtered list.
		int scrollIndex					= 0;

		PlayerData savedPlayerData 		= GameManager.Instance.SavedData.PersistentPlayerData;
		
		List<GameObject> goList 		= new List<GameObject>();
		
		for(int i = 0; i < currentCategory.FilteredWargear.Count; i++)
		{
			PopulateCommonInventoryComponent( currentCategory, m_StoreGrid.gameObject, i, ref goList );

			if(currentCategory.FilteredWargear[i].name.Equals(savedPlayerData.currentCharacterName))
			{
				scrollIndex				= i;
			}
		}
		
		if(m_InitialSetup)
		{
			//HACK:: need an update grid call here in case we only create two items on the dynamic scroll
			m_InitialSetup							= false;
			
			// The panel is shifted by one cell minus scrollIndex cells, and the clip centre by the
			// opposite amount, so the two stay in step. With cellWidth 200 and scrollIndex 2:
			// panel x = 200 - 400 = -200, and clip x = 400 - 200 = 200.
			m_StoreGrid.transform.parent.transform.localPosition	= 
				new Vector3( m_StoreGrid.cellWidth - (m_StoreGrid.cellWidth * scrollIndex), 0f, 0f);

			//focus on middle character at start
			UIPanel storePanel		= m_StoreGrid.transform.parent.GetComponent<UIPanel>();
			if(storePanel != null)
			{
				storePanel.clipRange= new Vector4( (m_StoreGrid.cellWidth * scrollIndex) - m_StoreGrid.cellWidth, storePanel.clipRange.y, 
				                                  storePanel.clipRange.z, storePanel.clipRange.w);
			}
		}

		// The grid is repositioned in the next LateUpdate, after NGUI has laid out the new cards.
		m_ShouldRepositionGrid					= true;
		return goList;
	}
	
	public void PopulateCommonInventoryComponent( InventoryCategory currentCategory, GameObject ichGameObject, int itemIndex, ref List<GameObject> goList )
	{
		GameObject currentButton	= null;
		// An existing child at this index is reused; otherwise the prefab is instantiated and its
		// button message is pointed at this object.
		if(ichGameObject.transform.childCount > itemIndex)
		{
			currentButton			= ichGameObject.transform.GetChild(itemIndex).gameObject;
		}
		else
		{
			currentButton						= NGUITools.AddChild(ichGameObject.gameObject, m_StoreCharacterPrefab);
			UIButtonMessage buttonMessage		= currentButton.GetComponent<UIButtonMessage>();
			if(buttonMessage != null)
			{
				buttonMessage.target			= this.gameObject;
			}
		}
		
		ModuleContext context 		= currentButton.GetComponent<ModuleContext>();
		
		if(context != null)
		{
			
			// Models, cameras and render textures are built only on the initial pass; later passes
			// only refresh labels and panels.
			if(m_InitialSetup)
			{
				UITexture marineTexture				= context.GetUITexture("MARINE_TEXTURE");
				RenderTexture marineRenderTexture  	= new RenderTexture(marineTexture.width, marineTexture.height, 1, RenderTextureFormat.ARGB32); 
				marineTexture.mainTexture 			= marineRenderTexture;
				
				GameObject marineCameraObject 		= new GameObject( "camera_"+currentCategory.FilteredWargear[itemIndex].locName.id );
				
				if(marineCameraObject != null)
				{
					//offset the cameras
					marineCameraObject.AddComponent<Camera>();
					marineCameraObject.camera.backgroundColor 				= new Color(0f, 0f, 0f, 0f);
					// Camera and model share x = -10 × (index + 1), so index 0 sits at -10 and
					// index 1 at -20. Each model stays apart in the world, and each camera renders
					// only its own model into the card's texture.
					marineCameraObject.transform.localPosition				= new Vector3( -10f * (itemIndex + 1), 0f, 1f );
					marineCameraObject.transform.localRotation				= new Quaternion( 0f, 180f, 0f, 0f );
					marineCameraObject.camera.targetTexture					= marineRenderTexture;
					marineCameraObject.camera.fieldOfView					= 40;
					marineCameraObject.camera.rect							= new Rect(0, 0, 1, 1.4f);
				}
				
				Rules.Object rulesObject	= RulesManager.Instance().GetByName<Rules.Object>(currentCategory.FilteredItemStatuses[itemIndex].name, true);
				GameObject marine	= WorldObjectHelpers.SpawnObject
					(null
					 , currentCategory.FilteredItemStatuses[itemIndex].name
					 , rulesObject
					 , new Vector3(-10f * (itemIndex + 1), -1.5f, -6f)
					 , new Quaternion( 0f, 0f, 0f, 0f )
					 );
				if(marine != null)
				{
					List<string>	initItems = new List<string>();
					// A character with saved data is equipped with the Looted or Purchased items
					// in its inventory; any other character gets its creation loot from the rules
					// object.
					if(GameManager.Instance.SavedData.PersistentPlayerData.characterDataDict.ContainsKey( currentCategory.FilteredItemStatuses[itemIndex].name ))
					{
						List<CommonInventoryManager.ItemStatus> ici = GameManager.Instance.SavedData.PersistentPlayerData.characterDataDict[ currentCategory.FilteredItemStatuses[itemIndex].name ].cdInventory;
						for(int i = 0; i < ici.Count; i++)
						{
							if( ici[i].state == (int) CommonInventoryManager.InventoryStates.Looted
							   || ici[i].state == (int) CommonInventoryManager.InventoryStates.Purchased)
							{
								initItems.Add( ici[i].name );
							}
						}
					}
					else
					{
						initItems = rulesObject.lootOnCreation.Execute(1, rulesObject, null, 0);
					}
					
					WargearManager wargearMgr =	marine.GetComponent<WargearManager>();
					
					wargearMgr.ClearEquipment();
					wargearMgr.EquipWargear(initItems);
					
					// Zero gravity and forward speed keep the display model in place.
					marine.GetComponent<MovementController>().m_gravity = 0;
					marine.GetComponent<MovementController>().m_constantForwardSpeed = 0;
					marine.tag = AllegianceTeam.Team1.ToString();
					marine.name = "model_" +currentCategory.FilteredWargear[itemIndex].locName.id;
					marine.GetComponent<CharacterManager>().BuildCombinedModel();
					
					marine.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", true);
					marine.SetActive(true);
				}
			}

			// The index prefix keeps card names distinct.
			currentButton.name	= itemIndex+""+ currentCategory.FilteredWargear[itemIndex].locName.id;
			
			UILabel nameLabel						= context.GetLabel( "NAME" );
			nameLabel.text							= LocManager.Instance.GetLocString(currentCategory.FilteredWargear[itemIndex].locName.id);
			
			PlayerData savedPlayerData 				= GameManager.Instance.SavedData.PersistentPlayerData;
			
			// Card states in priority order: the current character shows "Current"; an owned
			// character (purchased, or with saved data) shows "Use"; a character whose non-empty
			// conditions fail is locked; anything else shows its premium price.
			if(currentCategory.FilteredItemStatuses[itemIndex].name.Equals(GameManager.Instance.SavedData.PersistentPlayerData.currentCharacterName))
			{
				context.GetLabel("COST").text = "Current";
				context.GetElement("COST_ICON", true).SetActive(false);
				context.GetElement("UNLOCK_PANEL", true).SetActive(false);
				context.GetElement("LOCKED_PANEL", true).SetActive(false);
				context.GetElement("SALE", true).SetActive(false);
			}
			else if(m_manager.HasItemBeenPurchased(currentCategory.FilteredItemStatuses[itemIndex].name) ||
			        savedPlayerData.characterDataDict.ContainsKey( currentCategory.FilteredItemStatuses[itemIndex].name ) )
			{
				context.GetLabel("COST").text = "Use";
				context.GetElement("COST_ICON", true).SetActive(false);
				context.GetElement("UNLOCK_PANEL", true).SetActive(false);
				context.GetElement("LOCKED_PANEL", true).SetActive(false);
				context.GetElement("SALE", true).SetActive(false);
			}
			else if(currentCategory.FilteredWargear[itemIndex].conditions.Empty() == false &&
				currentCategory.FilteredWargear[itemIndex].conditions.Evaluate("PurchaseCharacter", GameManager.Instance.SessionData.InventoryPlayerObject, GameManager.Instance.SessionData.InventoryPlayerObject) == false)
			{
				context.GetElement("COST_ICON", true).SetActive(false);
				context.GetElement("UNLOCK_PANEL", true).SetActive(false);
				context.GetElement("LOCKED_PANEL", true).SetActive(true);
				
				UILabel lockedLabel							= context.GetElement("LOCKED_LABEL", true).GetComponent<UILabel>();	
				// Condition descriptions are joined with no separator.
				List<string> descriptions					= currentCategory.FilteredWargear[itemIndex].conditions.GetRulesLocDescriptions();
				lockedLabel.text							= string.Empty;
				for(int k = 0; k < descriptions.Count; k++)
				{
					lockedLabel.text						+= descriptions[k];
				}
				
				context.GetElement("SALE", true).SetActive(false);
			}
			else
			{
				context.GetLabel("COST").text = currentCategory.FilteredWargear[itemIndex].premiumprice.ToString();
				context.GetElement("COST_ICON", true).SetActive(true);
				context.GetElement("LOCKED_PANEL", true).SetActive(false);
				GameObject unlockPanelElement = context.GetElement("UNLOCK_PANEL", true);
				if(unlockPanelElement != null)
				{
					unlockPanelElement.SetActive(true);
					// Unlock buttons are retargeted so their messages reach this object.
					UIButtonMessage[] buttonMessages = unlockPanelElement.GetComponentsInChildren<UIButtonMessage>();
					for(int k = 0; k < buttonMessages.Length; k++)
					{
						buttonMessages[k].target = this.gameObject;
					}
					//We can't use CurrentWargear here because this isn't the item we have currently selected
					Rules.Wargear wargear = RulesManager.Instance().GetByName<Rules.Wargear>(currentCategory.FilteredWargear[itemIndex].name, true);
					// The sale badge shows only when the rules wargear carries the "sale" tag.
					if(wargear.tags.Contains("sale"))
					{
						context.GetElement("SALE", true).SetActive(true);
					}
				}
			}
			
			
		}
		// Every card is added and activated, whether or not it had a ModuleContext.
		goList.Add(currentButton);
		currentButton.SetActive(true);
	}
	
	#region Functionality
	void FinishedCentering()
	{
		// All cards shrink to 0.9 over half a second; CharacterSelected then scales the centred
		// card back to 1.
		for(int i = 0; i < centerGrid.transform.childCount; i++)
		{
			GameObject currentCharacter = centerGrid.transform.GetChild(i).gameObject;
			iTween.ScaleTo(currentCharacter, new Vector3(.9f, .9f, 1f), .5f);
		}
		
		if(centerGrid != null && centerGrid.centeredObject != null)
		{
			CharacterSelected(centerGrid.centeredObject) ;		
		}
	}
		
	public void CharacterSelected(GameObject character)
	{
		ModuleContext context = character.GetComponent<ModuleContext>();
		if(context != null)
		{
			iTween.ScaleTo(character , new Vector3(1, 1, 1), .5f);

			InventoryComponentHandler m_StoreICH		=	m_StoreGrid.GetComponent<InventoryComponentHandler>();
			int prefabIndex								= -1;
			List<GameObject> ichItems					= m_StoreICH.GetListOfICHObjects();
			// Finds the card's index by identity in the handler's object list; it stays -1 if the
			// card is not found.
			for(int i = 0; i < ichItems.Count; i++)
			{
				if(character.gameObject == ichItems[i])
				{
					prefabIndex						=	i;
					break;
				}
			}
			if(prefabIndex >= 0
			   && string.IsNullOrEmpty(m_StoreICH.CurrentCategory().FilteredItemStatuses[prefabIndex].name) == false)
			{
				m_manager.SetCurrentItem(prefabIndex, m_StoreICH);
				
				currentCharacterDescription.text			= LocManager.Instance.GetLocString(m_StoreICH.CurrentCategory().FilteredWargear[prefabIndex].locDescription.id);
				
				PlayerData savedPlayerData 					= GameManager.Instance.SavedData.PersistentPlayerData;
				// Centring on a character that has saved data and is not current switches to it at
				// once, with no purchase. The handler is then refreshed so the card states update.
				if(savedPlayerData.characterDataDict.ContainsKey( m_StoreICH.CurrentCategory().FilteredItemStatuses[prefabIndex].name ) &&
				   !m_StoreICH.CurrentCategory().FilteredItemStatuses[prefabIndex].name.Equals(savedPlayerData.currentCharacterName))
				{
					savedPlayerData.SwitchCurrentCharacter(m_StoreICH.CurrentCategory().FilteredItemStatuses[prefabIndex].name);	
					
					//NOTE:: this is only to refresh the store as for what is playable vs purchasable
					GameManager.Instance.SessionData.SwitchInventoryPlayer( savedPlayerData.currentCharacterName );
					m_manager.UpdateInventoryComponentHandler( m_StoreICH );
				}
			}
		}
	}
	
	public void PurchaseCharacter(GameObject unlockButton)
	{
		
		// The card is taken to be three parents above the unlock button.
		GameObject marinePanel						=	unlockButton.transform.parent.parent.parent.gameObject;
		if(marinePanel != null)
		{
			InventoryComponentHandler m_StoreICH	=	m_StoreGrid.GetComponent<InventoryComponentHandler>();
			
			CommonInventoryManager.ItemStatus item	= null;
			int prefabIndex							= -1;
			List<GameObject> ichItems				= m_StoreICH.GetListOfICHObjects();
			for(int i = 0; i < ichItems.Count; i++)
			{
				if(marinePanel == ichItems[i])
				{
					item	=	m_StoreICH.CurrentCategory().FilteredItemStatuses[i];
					prefabIndex	= i;
					break;
				}
			}
			// The item is made current before InvokeItem, because OnInvokedPurchaseable reads it
			// through GetCurrentItem and GetCurrentItemStatus.
			if(item != null && prefabIndex >= 0)
			{
				m_manager.SetCurrentItem(prefabIndex, m_StoreICH);
				m_manager.InvokeItem(item);
			}
			// The handler is refreshed whether or not a matching card was found.
			m_manager.UpdateInventoryComponentHandler( m_StoreICH );
		}
		
	}	
	#endregion
	
	#endregion
}
