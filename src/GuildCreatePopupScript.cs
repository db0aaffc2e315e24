/*
 * Builds the guild-creation popup. Start fills two NGUI grids with selectable symbol and region
 * items taken from the rules objects and preselects the first of each. SetSymbol and SetRegion
 * replace a selection when an item is picked. The chosen ids stay in guildSymbolID and
 * guildRegionID until CreateButtonClick packs them, with the name, description and recruitment
 * value, into one online create request. Click handlers are added in OnEnable and removed on
 * disable or destroy, so each showing holds one subscription per button.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using JsonFx;
using JsonFx.Json;
using JsonFx.Serialization;
using TalviNia;
using DB;

public class GuildCreatePopupScript : MonoBehaviour {
	
	public UIToggleSwitch recruitment;
	
	public UIButton create;
	public UIButton close;
	
	public UIButton symbol;
	public UIButton region;
	
	public UILabel guildNameLabel;
	public UILabel guildDescriptionLabel;
	
	public UIGrid guildSymbols;
	public UIGrid guildRegions;
	
	/// <summary>
	/// Ids of the current symbol and region picks. They stay 0 if Start finds no matching rules
	/// object, and 0 is then the value sent.
	/// </summary>
	private int guildSymbolID = 0;
	private int guildRegionID = 0;
	
	public GameObject guildSymbolPopup;
	public GameObject guildRegionPopup;
	public GameObject guildSymbol;
	public GameObject guildRegion;
	
	// Use this for initialization
	public void Start () {
		
		List<Rules.Object> objs = Rules.RulesManager.Instance().GetAllOfType<Rules.Object>();
			
		// Each flag stays true until the first matching object has been used as the preselected
		// default; later matches only add grid items.
		bool symbolDefaultSet = true;
		bool regionDefaultSet = true;
		
		for (int i = 0; i < objs.Count; ++i) {
			Rules.Object currentGuildObject = objs[i];
				
			string characterName = GameManager.Instance.SavedData.PersistentPlayerData.currentCharacterName;
			
			// With no current character name the fallback tag is used, so symbol items filtered by
			// character still appear.
			if(string.IsNullOrEmpty(characterName)) {
				characterName = "ultraMarine";
			}
			
			// A symbol needs both the guildSymbol tag and the character's tag. Because of the
			// else-if, an object tagged as both a symbol and a region goes only into the symbol
			// grid.
			if(currentGuildObject.tags.Contains("guildSymbol") && currentGuildObject.tags.Contains(characterName)) {
				
				GameObject newItem = AssetManager.Instance.GetAsset("GuildSymbolItem", "Prefabs/GUI/") as GameObject;
				
				newItem = NGUITools.AddChild(guildSymbols.gameObject, newItem);
								
				// Points the item's button message at this popup. SetSymbol and SetRegion take
				// such an item and read its rules id from the ObjectInt set a few lines below.
				newItem.GetComponent<UIButtonMessage>().target = this.gameObject;
				
				LocaliseLabel locLabel = newItem.GetComponent<LocaliseLabel>();
				locLabel.locID = currentGuildObject.locName.id;
				locLabel.parentLabel = newItem.transform.FindChild("Label").GetComponent<UILabel>();	
				
				UISprite icon = newItem.transform.FindChild("icon").GetComponent<UISprite>();	
				icon.spriteName = currentGuildObject.icon;	
				
				ObjectInt objInt = newItem.GetComponent<ObjectInt>();
				objInt.integer = currentGuildObject.id;
				
				if(symbolDefaultSet) {
					guildSymbol.GetComponentInChildren<UISprite>().spriteName = currentGuildObject.icon;
					guildSymbolID = currentGuildObject.id;
					symbolDefaultSet = false;
				}
				
			}
			else if(currentGuildObject.tags.Contains("regionSymbol")) {
				
				GameObject newItem = AssetManager.Instance.GetAsset("GuildRegionItem", "Prefabs/GUI/") as GameObject;
				
				newItem = NGUITools.AddChild(guildRegions.gameObject, newItem);
								
				newItem.GetComponent<UIButtonMessage>().target = this.gameObject;
				
				LocaliseLabel locLabel = newItem.GetComponent<LocaliseLabel>();
				locLabel.locID = currentGuildObject.locName.id;
				locLabel.parentLabel = newItem.transform.FindChild("Label").GetComponent<UILabel>();	
				
				UISprite icon = newItem.transform.FindChild("icon").GetComponent<UISprite>();	
				icon.spriteName = currentGuildObject.icon;	
				
				ObjectInt objInt = newItem.GetComponent<ObjectInt>();
				objInt.integer = currentGuildObject.id;
				
				if(regionDefaultSet) {
					guildRegion.GetComponentInChildren<UISprite>().spriteName = currentGuildObject.icon;
					guildRegionID = currentGuildObject.id;
					regionDefaultSet = false;
				}				
			}
		}
		
		// Repositioning once, after all children are added, lays out the new items in each grid.
		guildSymbols.Reposition();
		guildRegions.Reposition();
	}
	
	public void OnEnable() {
		UIEventListener.Get(close.gameObject).onClick += CloseButtonClick;	
		UIEventListener.Get(create.gameObject).onClick += CreateButtonClick;
		UIEventListener.Get(symbol.gameObject).onClick += SymbolButtonClick;
		UIEventListener.Get(region.gameObject).onClick += RegionButtonClick;
	}

	/// <summary>
	/// SetActive(false) on this object triggers OnDisable. Removing the handlers here pairs with
	/// OnEnable, so reopening the popup does not make a click fire twice.
	/// </summary>
	public void OnDisable() {
		DeregisterDelegates();
	}
	
	public void OnDestroy() {
		DeregisterDelegates();
	}
	
	private void DeregisterDelegates() {
		UIEventListener.Get(close.gameObject).onClick -= CloseButtonClick;	
		UIEventListener.Get(create.gameObject).onClick -= CreateButtonClick;
		UIEventListener.Get(symbol.gameObject).onClick -= SymbolButtonClick;
		UIEventListener.Get(region.gameObject).onClick -= RegionButtonClick;
	}
	
	void CloseButtonClick(GameObject go) {
		this.gameObject.SetActive(false);
		guildSymbolPopup.SetActive(false);
	}
	
	void CreateButtonClick(GameObject go) {
		
		string playerCharacterName = GameManager.Instance.SavedData.PersistentPlayerData.currentCharacterName;
		
		// Symbol id first, then region id, separated by a comma: symbol 3 and region 7 give "3,7".
		string factions = System.Convert.ToString(guildSymbolID) + "," + System.Convert.ToString(guildRegionID);
		
		int recruitment = (int)this.recruitment.barValue;
	
		// The popup closes right after the request is issued. CreateGuildCallback runs later and
		// refreshes guild, member and challenge data, whatever the error value.
		CarnageOnlineManager.FRSInstance._CreateGuild(guildNameLabel.text, guildDescriptionLabel.text, playerCharacterName, factions, recruitment, CreateGuildCallback);
		
		this.gameObject.SetActive(false);
		guildSymbolPopup.SetActive(false);
	}
	
	void CreateGuildCallback(object r, int error) {
		GuildManager.Instance.RefreshGuilds();
		GuildManager.Instance.RefreshMembers();
		GuildManager.Instance.RefreshChallenge();
	}
	
	void SymbolButtonClick(GameObject go) {
		guildSymbolPopup.SetActive(true);
	}
	
	void RegionButtonClick(GameObject go) {
		guildRegionPopup.SetActive(true);
	}
	
	/// <summary>
	/// Copies the picked item's sprite and label into the shown symbol, hides the picker, and
	/// stores the item's id for the next create request.
	/// </summary>
	public void SetSymbol(GameObject go) {
		
		guildSymbol.GetComponentInChildren<UISprite>().spriteName = go.GetComponentInChildren<UISprite>().spriteName;
		guildSymbol.GetComponentInChildren<UILabel>().text = go.GetComponentInChildren<UILabel>().text;
		
		guildSymbolPopup.SetActive(false);
		
		guildSymbolID = go.GetComponent<ObjectInt>().integer;
	}
	
	/// <summary>
	/// Works the same way as SetSymbol, but for the region picker and guildRegionID.
	/// </summary>
	public void SetRegion(GameObject go) {

		guildRegion.GetComponentInChildren<UISprite>().spriteName = go.GetComponentInChildren<UISprite>().spriteName;
		guildRegion.GetComponentInChildren<UILabel>().text = go.GetComponentInChildren<UILabel>().text;
		
		guildRegionPopup.SetActive(false);
		
		guildRegionID = go.GetComponent<ObjectInt>().integer;
	}
	
	void OnSubmitGuildName() {
	}
}
