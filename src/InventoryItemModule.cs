/*
 * Drives one inventory slot's NGUI widgets. It finds child elements by name through ModuleContext
 * lookups and toggles them to show empty, equipped, disabled, upgrading, selected and shop states,
 * and it fills in labels, sprites and colours. A screen binds its release handler through
 * SetItemButtonGameObject and SetItemSelected. While an upgrade runs, the screen polls
 * UpdateUpgradingTime, which reads the times stored by SetItemUpgrading. SetItemSelected reads the
 * equipped_item and item_forging flags, so SetItemEquipped and SetItemUpgrading should run before
 * it. OnPress records the pose and depth that ResetPosition and HasPositionChanged later use, with
 * one static flag shared by every slot.
 */
using UnityEngine;
using TalviNia;

// Inventory Item Module
public class InventoryItemModule : ModuleContext
{
	public GameObject target;																	// Target for on selection delegate
	public string functionName;
	
	/// <summary>
	/// Static, so every slot shares it: the first press sets it and any release inside an Inventory
	/// parent clears it, and UIDragObject is enabled only on a press made while it is clear.
	/// </summary>
	private static bool isItemBeingDragged = false;												// Flag to avoid more than one item being dragged at once

	/// <summary>
	/// OnPress captures this on each press; until then it stays zero and identity, which
	/// HasPositionChanged compares against if no press has happened.
	/// </summary>
	Vector3    initialPosition = Vector3.zero;													// Initial position
	Quaternion initialRotation = Quaternion.identity;											// Initial rotation
	int initialDepth;																			// Initial depth
	/// <summary>
	/// OnPress sets this and ResetPosition clears it, so a saved pose is restored at most once per
	/// press.
	/// </summary>
	bool initialComponentsSet = false;															// Initial components set flag
	/// <summary>
	/// SetItemUpgrading stores these; their difference is the full upgrade length that
	/// UpdateUpgradingTime divides by.
	/// </summary>
	System.DateTime m_StartUpgradeTime;															// Upgrade start time
	System.DateTime m_EndUpgradeTime;															// Upgrade end time
	
	
	// Set inventory on select call
	public void	SetItemEquipTarget(GameObject go)
	{		
		target = go; 
	}
	
	/// <summary>
	/// Points the slot's own UIEventTrigger release at screenContext's ItemButtonOnRelease, named
	/// by string. An existing first delegate is retargeted rather than a new one added, so repeated
	/// calls leave one handler.
	/// </summary>
	public void SetItemButtonGameObject(MonoBehaviour screenContext)
	{
		UIEventTrigger trigger = GetComponent<UIEventTrigger>();
		if(trigger.onRelease.Count == 0)
		{
			EventDelegate eventDelegate = new EventDelegate(screenContext,"ItemButtonOnRelease");
			trigger.onRelease.Add(eventDelegate);
		}
		else
		{
			trigger.onRelease[0].target = screenContext;
			trigger.onRelease[0].methodName = "ItemButtonOnRelease";
		}
	}

	// Set item brand
	public void SetBrandName(string name)
	{
		UILabel label = GetLabel("Brand_Label");
		if(label != null)
		{
			label.text = name;
		}
	}

	public void SetItemName(string name)
	{
		UILabel label = GetLabel("Label");
		label.gameObject.SetActive(true);
		if(label != null)
		{
			label.text = name;
		}
	}

	// Set item to empty
	public void SetItemEmpty(bool isEmpty)
	{
		GameObject emptyItem = GetElement("empty_item", true);
		emptyItem.SetActive(isEmpty);
	}
	
	/// <summary>
	/// Emptiness is read back from the empty_item child's active flag, so it reflects the last
	/// SetItemEmpty call.
	/// </summary>
	public bool	IsEmpty()
	{
		GameObject emptyItem = GetElement("empty_item", true);
		return emptyItem.activeSelf;
	}
	
	// Set item to equipped
	public void SetItemEquipped(bool isEquipped)
	{
		GameObject equippedItem = GetElement("equipped_item", true);
		equippedItem.SetActive(isEquipped);
	}
	
	// Set item to disabled
	public void SetItemDisabled(bool isDisabled)
	{
		GameObject disabledItem = GetElement("item_disabled", true);
		disabledItem.SetActive(isDisabled);
	}

	// Set item to upgrading
	public void SetItemUpgrading(bool isUpgrading, System.DateTime startTime, System.DateTime endTime)
	{
		GameObject upgradingItem = GetElement("item_forging", true);
		upgradingItem.SetActive(isUpgrading);
		//set the timer
		m_StartUpgradeTime = startTime;
		m_EndUpgradeTime = endTime;

		// The selection highlight's first child label doubles as the upgrade button text: the skip
		// string while upgrading, the upgrade string otherwise. The times above are stored even
		// when isUpgrading is false.
		GameObject itemSelected = GetElement("item_selected", true);
		UILabel upgradeLbl = itemSelected.GetComponentInChildren<UILabel>();
		if(upgradeLbl != null)
		{
			if(isUpgrading)
				upgradeLbl.text = LocManager.Instance.GetLocString("skip_upgrade_id");
			else
				upgradeLbl.text = LocManager.Instance.GetLocString("upgrade_id");
		}
	}
	
	// Update the timer now, called via update from armory screen
	public float UpdateUpgradingTime()
	{
		//local var
		float progress = 0;

		GameObject upgradingItem = GetElement("item_forging", true);
		UISprite progress_sprite = upgradingItem.GetComponentInChildren<UISprite>();
		if(progress_sprite != null)
		{
			// Progress is the fraction still remaining, not elapsed: with 600 s total and 360 s
			// left, fillAmount is 0.6, and it falls towards 0 as the end time nears.
			double timeRemaining = GetTimeRemaining().TotalSeconds;
			System.TimeSpan ts = m_EndUpgradeTime.Subtract(m_StartUpgradeTime);
			double totalTime = ts.TotalSeconds;

			// Zero or reversed start and end times return 0 before the division, leaving the
			// sprite's fill unchanged.
			if(totalTime <= 0)
				return 0;

			//update
			progress = (float)(timeRemaining / totalTime);
			if(float.IsPositiveInfinity(progress))
			{
				progress = 0.0f;
			}
			else if(float.IsNegativeInfinity(progress))
			{
				progress = 0.0f;
			}

			progress_sprite.fillAmount = progress;
		}

		// Returns 0 when the forging element has no child UISprite.
		return progress;
	}

	public System.TimeSpan GetTimeRemaining()
	{
		// Compares against local DateTime.Now, so the result turns negative once the stored end
		// time has passed.
		return m_EndUpgradeTime.Subtract(System.DateTime.Now);
	}
	
	// Set item to selected
	public void SetItemSelected(bool isSelected, MonoBehaviour screenContext = null)
	{
		GameObject itemSelected = null;
		GameObject equippedItem = GetElement("equipped_item", true);
		// Equipped slots use a separate highlight, so SetItemEquipped must be applied before
		// selecting for the right one to be chosen.
		if(equippedItem.activeSelf)
		{
			itemSelected = GetElement("equipped_item_selected", true);
		}
		else
		{
			itemSelected = GetElement("item_selected", true);
		}

		if(itemSelected != null)
		{
			itemSelected.SetActive(isSelected);
		}

		// On selection, the highlight's child trigger is rebound to screenContext in the same way
		// as SetItemButtonGameObject; the null default is passed through as the target.
		if(isSelected)
		{
			//bind the upgrade button with the new selection
			UIEventTrigger trigger = itemSelected.GetComponentInChildren<UIEventTrigger>();
			if(trigger != null)
			{
				if(trigger.onRelease.Count == 0)
				{
					EventDelegate eventDelegate = new EventDelegate(screenContext,"ItemButtonOnRelease");
					trigger.onRelease.Add(eventDelegate);
				}
				else
				{
					trigger.onRelease[0].target = screenContext;
					trigger.onRelease[0].methodName = "ItemButtonOnRelease";
				}
			}

			//modify the state if needed
			UILabel itemLbl = itemSelected.GetComponentInChildren<UILabel>();
			if(itemLbl != null)
			{
				// The label follows the current item_forging flag, not the stored times.
				GameObject forgingGO = GetElement("item_forging", true);
				if(forgingGO.activeSelf)
				{
					itemLbl.text = LocManager.Instance.GetLocString("skip_upgrade_id");
				}
				else
				{
					itemLbl.text = LocManager.Instance.GetLocString("upgrade_id");
				}
			}
		}
	}
	
	// Set category icon
	public void	SetCategoryIcon( Texture icon)
	{
		UISprite icon_sprite = GetSprite("Category_icon");
		if(icon_sprite != null)
		{
			// Only the texture's name is used, as a sprite name within the sprite's current atlas.
			icon_sprite.spriteName = icon.name;
		}
	}
	
	public void	SetCategoryIcon(string icon, UIAtlas atlas)
	{
		UISprite icon_sprite = GetSprite("Category_icon");
		if(icon_sprite != null)
		{
			icon_sprite.atlas = atlas;
			icon_sprite.spriteName = icon;
		}
	}

	// Show / hide item tier colour
	public void	SetTierColour(Color tierColor)
	{		
		UISlicedSprite tierColour = GetSlicedSprite("tier_colour");
		if(tierColour != null) 
		{
			tierColour.color = tierColor;
		}
	}

	public void SetInventoryIcon(string icon, int rarity, Color rarityColour)
	{
		WargearIconHelper.SetIcon(GetSprite("item_sprite"), icon);
		// The forging overlay always gets the fixed icon_gear_bg icon, whatever the item icon is.
		WargearIconHelper.SetIcon(GetSprite("item_forging_sprite"), "icon_gear_bg");
		GetSprite("item_sprite").gameObject.SetActive(true);

		UISprite iconBackground = GetSprite("icon_background");
		if(iconBackground != null)
		{
			iconBackground.color = rarityColour;
		}
		WargearIconHelper.SetFrameBorder(GetSprite("icon_frame"), rarity);
		
	}

	/// <summary>
	/// Each state method sets its own marker active and the remaining state children inactive, out
	/// of eight names; none of them activates state_rent or state_rented.
	/// </summary>
	public void SetLockedState()
	{
		GetElement("state_locked", true).SetActive(true);

		//disable all other states
		GetElement("state_buy", true).SetActive(false);
		GetElement("state_equipped", true).SetActive(false);
		GetElement("state_indelivery", true).SetActive(false);
		GetElement("state_new", true).SetActive(false);
		GetElement("state_new_delivered", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	public void SetEquippedState()
	{
		GetElement("state_equipped", true).SetActive(true);
		
		//disable all other states
		GetElement("state_locked", true).SetActive(false);
		GetElement("state_buy", true).SetActive(false);
		GetElement("state_indelivery", true).SetActive(false);
		GetElement("state_new", true).SetActive(false);
		GetElement("state_new_delivered", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	public void SetPurchaseableState()
	{
		GetElement("state_buy", true).SetActive(true);
		
		//disable all other states
		GetElement("state_equipped", true).SetActive(false);
		GetElement("state_locked", true).SetActive(false);
		GetElement("state_indelivery", true).SetActive(false);
		GetElement("state_new", true).SetActive(false);
		GetElement("state_new_delivered", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	public void SetNewItemState()
	{
		// A new item shows both the new and buy markers.
		GetElement("state_new", true).SetActive(true);
		GetElement("state_buy", true).SetActive(true);
		
		//disable all other states
		GetElement("state_equipped", true).SetActive(false);
		GetElement("state_locked", true).SetActive(false);
		GetElement("state_indelivery", true).SetActive(false);
		GetElement("state_new_delivered", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	/// <summary>
	/// Owned has no marker of its own: all eight are hidden.
	/// </summary>
	public void SetOwnedState()
	{
		//disable all other states
		GetElement("state_new", true).SetActive(false);
		GetElement("state_buy", true).SetActive(false);
		GetElement("state_equipped", true).SetActive(false);
		GetElement("state_locked", true).SetActive(false);
		GetElement("state_indelivery", true).SetActive(false);
		GetElement("state_new_delivered", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	public void SetNewlyDeliveredState()
	{
		GetElement("state_new_delivered", true).SetActive(true);

		//disable all other states
		GetElement("state_new", true).SetActive(false);
		GetElement("state_buy", true).SetActive(false);
		GetElement("state_equipped", true).SetActive(false);
		GetElement("state_locked", true).SetActive(false);
		GetElement("state_indelivery", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	public void SetInDeliveryState()
	{
		GetElement("state_indelivery", true).SetActive(true);
		
		//disable all other states
		GetElement("state_new_delivered", true).SetActive(false);
		GetElement("state_new", true).SetActive(false);
		GetElement("state_buy", true).SetActive(false);
		GetElement("state_equipped", true).SetActive(false);
		GetElement("state_locked", true).SetActive(false);
		GetElement("state_rent", true).SetActive(false);
		GetElement("state_rented", true).SetActive(false);
	}
	
	// UI Drag and drop
	public void OnPress(bool isPressed) 
	{
		// Drag handling applies only when the parent carries an InventoryComponentHandler named
		// Inventory; elsewhere presses are ignored.
		InventoryComponentHandler InventoryComponent = this.transform.parent.GetComponent<InventoryComponentHandler>();

		if(InventoryComponent != null && InventoryComponent.name.Equals("Inventory"))
		{

			UIPanel panel = GetComponent<UIPanel>();

			if (isPressed) 
			{
				if(isItemBeingDragged == false)
				{
					isItemBeingDragged = true;
					//mark this element as being currently dragged
					
					UIDragObject drag = this.gameObject.GetComponent<UIDragObject>();
					if(drag != null)
					{
						drag.enabled = true;
					}
				}
				
				
				//panel is pressed, bring it to front
				initialPosition = this.transform.position;
				initialRotation = this.transform.rotation;
				initialDepth = panel.depth;
				initialComponentsSet = true;
				
				panel.depth = initialDepth + 1;
				
			}
			else
			{
				// Release clears the shared flag and restores the depth saved at press without
				// moving the item; ResetPosition does the moving.
				isItemBeingDragged = false;
				UIDragObject drag = this.gameObject.GetComponent<UIDragObject>();
				if(drag != null)
				{
					drag.enabled = false;
				}
				
				//if we are releasing a panel
				panel.depth = initialDepth;
			}
		}
	}

	// Move item back to it's initial position
	public void ResetPosition()
	{
		if(initialComponentsSet)
		{
			this.transform.position = initialPosition;
			this.transform.rotation = initialRotation;
			initialComponentsSet = false;
		}
	}
	
	public bool	HasPositionChanged()
	{
		bool hasPositionChanged = false;
		
		InventoryComponentHandler InventoryComponent = this.transform.parent.GetComponent<InventoryComponentHandler>();
		
		if(InventoryComponent != null && InventoryComponent.name.Equals("Inventory"))
		{
			// Any difference in position or rotation from the pose saved at press counts as a
			// change; outside an Inventory parent the answer is always false.
			if(this.transform.position != initialPosition || this.transform.rotation != initialRotation)
			{
				hasPositionChanged = true;
			}
		}		

		return hasPositionChanged;
	}
}
