/*
 * Builds the category drop-down for a store grid once, and swaps the grid's contents when the
 * player picks another entry. The build runs on the first LateUpdate, and again after
 * ReinitializePopupList. LateUpdate walks the categories of the grid's InventoryComponentHandler,
 * keeps the visible ones, adds their localized names to the popup and records in locIDLookup which
 * category each localized name came from. OnSelectionChange caches the chosen text and starts a
 * coroutine that empties the grid, then asks CommonInventoryManager to switch to the category
 * whose localized name matches.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Rules;
using TalviNia;
using Utilities;

public class PopulateStorePopupList : MonoBehaviour 
{
	public	UIGrid			storeGrid;
#pragma warning disable 0649
	public	UILabel			currentCategoryLabel;	
#pragma warning restore 0649
	public	GameObject		newCategoryArrow;
	public	UIPopupList		categoryPopupList;
	public	GameObject		guildCreatePopup;

	/// <summary>
	/// Gates the one-time build in LateUpdate; ReinitializePopupList clears it so the next
	/// LateUpdate rebuilds the list.
	/// </summary>
	private	bool					initialized			= false;	
	private string cachedSelection;

	/// <summary>
	/// Prefix for category names; UpdateStoreComponent accepts a selection with or without it.
	/// </summary>
	private	static	string			newStr				= "*";
	/// <summary>
	/// Two categories that localize to the same text leave only the last category name under that
	/// key.
	/// </summary>
	public	Dictionary<string, string>	locIDLookup			= new Dictionary<string, string>();
	
	void Start() 
	{
	}

	void Update()
	{
	}

	void LateUpdate()
	{
		if(!initialized)
		{
			int		newDetected			= 0;
			int		ictVisible			= 0;
			bool	set					= false;
			
			// Cleared first so a rebuild appends no duplicate entries.
			categoryPopupList.items.Clear();

			InventoryComponentHandler storeICH = storeGrid.GetComponent<InventoryComponentHandler>();
			PlayerData savedPlayerData = GameManager.Instance.SavedData.PersistentPlayerData;
			for(int i = 0, ilen = storeICH.categories.Length; i < ilen; i++)
			{
				// A category is visible when its filter has items, when it is "Store" while the
				// mission cache is closed, or when it is "PurchasedSupply" and the current
				// character has a non-empty supply cache. ContainsKey runs before indexing, so a
				// character with no entry does not throw.
				bool visible		=	storeICH.categories[i].FilteredItemStatuses.Count > 0 ||
					(storeICH.categories[i].name.Equals("Store") && IPlayerData.isMissionCacheOpen == false) ||
						(storeICH.categories[i].name.Equals("PurchasedSupply") && (savedPlayerData.supplyCaches.ContainsKey(IPlayerData.characterName) &&	savedPlayerData.supplyCaches[IPlayerData.characterName].Count > 0));
				
				if(visible)
				{
					ictVisible++;
					
					// The first visible category is always applied. A later "PurchasedSupply"
					// replaces it when the mission cache is open and the character has supply
					// caches or cache items.
					if(!set || (IPlayerData.isMissionCacheOpen == true
						&& storeICH.categories[i].name.Equals("PurchasedSupply")
						&& ((savedPlayerData.supplyCaches.ContainsKey(IPlayerData.characterName)
							&& savedPlayerData.supplyCaches[IPlayerData.characterName].Count > 0)
							|| (savedPlayerData.supplyCacheItems.ContainsKey(IPlayerData.characterName)
								&& savedPlayerData.supplyCacheItems[IPlayerData.characterName].Count > 0))))
					{	
						//lets set the first category to Crates as default since this is probably the intention of supply crate to take you to
						//the crate component on the home inventory screen
						InventoryComponentHandler currentICH		=	CommonInventoryManager.Instance.GetCurrentInventoryComponentHandler();
						// Current handler and item are read before SetCategory, which can change
						// them.
						int currentItemIndex	=	CommonInventoryManager.Instance.GetCurrentItemIndex();
						CommonInventoryManager.Instance.SetCategory(i, storeICH);
						//restore state if this wasn't the first set
						if(currentICH != null && currentICH.name.Equals("Store") == false)
						{
							CommonInventoryManager.Instance.SetCurrentItem(currentItemIndex, currentICH);
						}
						// Resetting set makes the block below relabel the popup with this
						// category.
						set = false;
					}
					
					string c		= newDetected > 0 ? newStr : string.Empty;
					string catID	= storeICH.categories[i].name;

					string catlocID	= LocManager.Instance.GetLocString(catID);
					
					// Keyed by the text without the prefix.
					locIDLookup[catlocID]	= catID;
					
					catlocID		= c + catlocID;
					categoryPopupList.items.Add(catlocID);
					if(newDetected > 0)
					{
						newDetected++;
					}
					
					if(!set)
					{
						currentCategoryLabel.text	=	catlocID;
						categoryPopupList.selection	=	currentCategoryLabel.text;
						set = true;
					}
				}
			}

			// With no visible category, the label falls back to the localized "Store" and the
			// popup selection is left as it was.
			if (set == false)
			{ 
				string locString = LocManager.Instance.GetLocString("Store");
				currentCategoryLabel.text = locString;
			}

			// With fewer than two entries there is nothing to switch to, so the arrow is hidden.
			if(ictVisible < 2)
			{
				newCategoryArrow.SetActive(false);
			}
			else
			{
				newCategoryArrow.SetActive(true);
				if(newDetected > 1)
				{
					StartPlayingArrowAnimation(newCategoryArrow);
				}else{
					StopPlayingArrowAnimation(newCategoryArrow);
				}
			}
			
			initialized = true;
		}
	}

	public	void ReinitializePopupList()
	{
		locIDLookup.Clear();
		initialized = false;
	}

	private void StartPlayingArrowAnimation(GameObject arrow)
	{
		Animation arrowAnim = arrow.GetComponent<Animation>();
		// Checked so a rebuild does not restart an animation that is already playing.
		if(!arrowAnim.isPlaying)
		{
			arrowAnim.Play("anim_arrow_DropDown");
		}
	}
	
	private void StopPlayingArrowAnimation(GameObject arrow)
	{
		Animation arrowAnim = arrow.GetComponent<Animation>();
		if(arrowAnim.isPlaying)
		{
			arrowAnim.Stop();
		}
	}

	public void OnSelectionChange()
	{
		// Stored in a field because the coroutine reads it frames later.
		cachedSelection = UIPopupList.current.value;
		//we need to cache the item here because not all ICHostUpdates get done (since we aren't leaving)
		InventoryScreenContext.CacheCurrentItem();

		currentCategoryLabel.text	= UIPopupList.current.value;
		StartCoroutine(UpdateStoreComponent());
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so one pass of the for loop marks every child.
	/// The while loop then waits 0.1 s and checks again until the grid is empty, and only then
	/// switches category.
	/// </summary>
	IEnumerator UpdateStoreComponent()
	{
		InventoryComponentHandler storeICH = storeGrid.GetComponent<InventoryComponentHandler>();
		while(storeICH.transform.childCount > 0)
		{
			for(int index = 0; index < storeICH.transform.childCount; index++)
			{
				GameObject.Destroy(storeICH.transform.GetChild(index).gameObject);
			}

			yield return new WaitForSeconds(0.1f);
		}

		for(int i = 0, len = storeICH.categories.Length; i < len; i++)
		{
			string locID		= storeICH.categories[i].name;
			string locString	= LocManager.Instance.GetLocString(locID);
			// Matches either the plain localized name or the prefixed one.
			if(cachedSelection == locString || cachedSelection == (newStr + locString))
			{
				CommonInventoryManager.Instance.SetCategory(i, storeICH);
				yield return null;
			}
		}

		// Restores the item cached in OnSelectionChange, after the new category is set.
		InventoryScreenContext.ResetToCurrentCachedItem();
	}

}
