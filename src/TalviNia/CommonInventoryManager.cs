using System;
using System.Collections.Generic;
using System.Linq;
using Rules;
using UnityEngine;
using rstring = System.String;
using rint = System.Int32;
using rchar = System.Char;
using ruint = System.UInt32;
using rbyte = System.Byte;
using rsbyte = System.SByte;
using rshort = System.Int16;
using rushort = System.UInt16;
using rlong = System.Int64;
using rulong = System.UInt64;
using rdouble = System.Double;
using rfloat = System.Single;
using rdecimal = System.Decimal;
using rbool = System.Boolean;
using robject = System.Object;

namespace TalviNia
{
	/// <summary>
	/// Singleton that holds the character's owned gear, the purchase counts and the active store
	/// handler and item index. Call Initialize before any other member, since the callbacks, state
	/// info and gear index are set there.
	/// </summary>
	public class CommonInventoryManager : Singleton<CommonInventoryManager>
	{
		/// <summary>
		/// The numeric values are stored in ItemStatus.state as ints and are saved with it, so
		/// inserting or reordering entries changes what saved states mean. NumStates is a count and
		/// is never a real state.
		/// </summary>
		public enum InventoryStates
		{
			Locked = 0,
			NewlyAvailable,
			Purchaseable,
			Rentable,
			InDelivery,
			NewlyDelivered,
			Owned,
			Equipped,
			UpgradingOwned, // not for upgrade store
			UpgradingEquipped, // battl cards
			RewardToClaim,
			Consumed,
			Gift,
			GuildLoot,
			SupplyCacheItem, // virtual items
			NumStates,
			// Older names of the states worn gear is in, still used by saves and callers.
			Wargear = Equipped,
			DebugWargear = Equipped,
			Looted = Equipped,
			Purchased = UpgradingEquipped
		};

		/// <summary>
		/// The currency an item is bought with, kept in ItemStatus.currencyType as an int; the
		/// values match GameConst.CurrencyEnum.
		/// </summary>
		public enum CurrencyTypes
		{
			Mission = 0, // standard currency earned in missions
			Premium,
			Token, // company (pvp) currency
			Free
		};

		/// <summary>
		/// Older names of the worn states, compared with ItemStatus.state.
		/// </summary>
		public static class ItemState
		{
			public const int WEARING = (int)InventoryStates.Equipped;
			public const int SPECIALTY = (int)InventoryStates.UpgradingEquipped;
		}

		public class ItemStateInfo
		{
			public delegate void ItemStateHandler();
			public InventoryStates name;
			public ItemStateHandler OnSelected =  delegate(){ };
			public ItemStateHandler OnInvoked = delegate(){ };
		
		}

		/// <summary>
		/// Mutable per-item record. The same instance is shared by the owned gear list,
		/// characterGearLookup and the category FilteredItemStatuses, so changing a field in one
		/// place shows up in all of them.
		/// </summary>
		[Serializable]
		public class ItemStatus 
		{
			public delegate void ItemStatusHandler(ItemStatus item);

			public string name;
			public int state;
			public int startLevel;
			public int level;
			public int maxLevel;
			public int subUpgrades;
			public int currencyType;
			private DateTime m_timeStart;
			private DateTime m_timeEnd;
			public int uses;

			public ItemStatus()
			{
			}

			public DateTime TimeStart { get { return m_timeStart; } set { m_timeStart = value; } }
			public DateTime TimeEnd { get { return m_timeEnd; } set { m_timeEnd = value; } }


			/// <summary>
			/// Utilized to clone ItemStatus to use a buffer while the server passes item initialized.
			/// Preven item rollback, maintains the item status agrees with server status.
			/// </summary>
			/// <param name="original">Original.</param>
			public void Clone(ItemStatus original){
				this.name			= original.name;
				this.state 			= original.state; 
				this.startLevel		= original.startLevel;
				this.level 			= original.level; 
				this.maxLevel 		= original.maxLevel; 
				this.subUpgrades 	= original.subUpgrades; 
				this.TimeStart 		= original.TimeStart; 
				this.TimeEnd 		= original.TimeEnd; 
				this.uses 			= original.uses; 
				this.currencyType	= original.currencyType;
			}

		}

		public class Purchases
		{
			public int numberOfPurchases;
			
			/// <summary>
			/// The private parameterless constructor makes callers give a purchase count
			/// explicitly.
			/// </summary>
			private Purchases() {}
			
			public Purchases(int numPurchases) {
				numberOfPurchases = numPurchases;
			}
		}
		
		public class Attribute
		{
			public ModifierType type;
			public float originalValue;
			public float adjustedValue;

			/// <summary>
			/// When this is set it replaces the RulesMixin.GetModifier lookup for both
			/// originalValue and adjustedValue.
			/// </summary>
			public AttributeOverrideCallback attributeOverrideCallback; // call this to override determining the level differently. Can be used to override more than
														// just an attribute pair.  You could conceivably override the whole set of upgrade 
			                                            // attributes on the fly.
								
		}

		public delegate float AttributeOverrideCallback( GameObject character );
		public delegate void ICHPopupCallback( InventoryComponentHandler ich );

		private Dictionary<InventoryStates, ItemStateInfo> m_itemStateInfo;
		private RulesMixin m_characterRules;
		private CommonInventoryCallbacks m_inventoryCallbacks;
		private List<Attribute> m_characterAttributes;

		private int m_activeHandlerItemIndex;
		private InventoryComponentHandler m_activeHandler;
		private int m_previousHandlerItemIndex;
		private InventoryComponentHandler m_previousHandler;

		private RulesHandle m_playerEquipmentProxy;
		private WargearManager m_playerWargearManager;
		public List<ItemStatus> m_characterOwnedGear;
		private Dictionary<string, Purchases> m_playerPurchases;


		// This could be refactored, but its better health practice to have a facility that collects up all the gear with a given tag (like Sword) or slot (like Head).
		// This method of organizing data will make it unnecessary to use LINQ.
		private Dictionary<string, List<Wargear>> m_IndexedGear = new Dictionary<string, List<Wargear>>();
		/// <summary>
		/// Keyed by name. A second registration under the same name (the screen loaded again)
		/// replaces the first handler.
		/// </summary>
		private Dictionary<string, InventoryComponentHandler> m_componentHandlers = new Dictionary<string, InventoryComponentHandler>();

		public ItemStatus.ItemStatusHandler OnItemObtained =  delegate(ItemStatus a){ };
		/// <summary>
		/// Keyed by Wargear.id, with one ItemStatus per id. Initialize keeps the first status for a
		/// duplicate id, while UpdatePlayerGearAndProxy throws on one.
		/// </summary>
		public Dictionary<rint, ItemStatus> characterGearLookup = new Dictionary<rint, ItemStatus>();
		public ICHPopupCallback AssignICHPopulateCallback = delegate(InventoryComponentHandler a){ };
		
		public void RegisterInventoryHandler(string name, InventoryComponentHandler handler)
		{
			m_componentHandlers[name] = handler;

			ProcessInventoryHandler(handler);

			AssignICHPopulateCallback(handler);
			handler.PopulateComponent();
		}

		public void Initialize(CommonInventoryCallbacks inventoryCallbacks,
		                       GameObject proxyPlayer, 
		                       List<ItemStatus> playerGear, 
                               Dictionary<string, Purchases> playerPurchases)
		{
			// cache player owned gear
			m_characterOwnedGear = playerGear;
			
			// clear lookup and build new one
			characterGearLookup.Clear();
			int itemCount = playerGear.Count;
			for(int i=0; i<itemCount; i++)
			{
				ItemStatus currentItemStatus = playerGear[i];
				// Throws if the name has no Wargear, because currentGear.id is read without a null
				// check. The lookup is case sensitive.
				Wargear currentGear = Rules.RulesManager.Instance().GetByName<Wargear>( currentItemStatus.name, caseSensitive: true );
				if(!characterGearLookup.ContainsKey(currentGear.id))
					characterGearLookup.Add(currentGear.id, currentItemStatus);
			}
			
			// cache other important class members
			m_playerPurchases = playerPurchases;
			
			// Store the list of callbacks passed in.
			m_inventoryCallbacks = inventoryCallbacks;
			m_itemStateInfo = m_inventoryCallbacks.GetItemStateInfo();

			// index all the wargear we have so that the client code can use the full battery of Wargear manipulation functions
			IndexWargear();

			// Stays null when no proxy player is given, and
			// GenerateAttributesAndModelForSelectedItem then skips all attribute and model work.
			m_characterAttributes = null;

			// Setup proxy player
			SetupProxyPlayer( proxyPlayer );
		}

		private void SetupProxyPlayer(GameObject proxyPlayer)
		{			
			// gather an attributes list, which the client code can use to determine modifications to attributes which the proxy player may need.
			// We do this after the for loop so that Wargear reset will be done on the existing list.
			if( proxyPlayer != null ) {
				m_playerEquipmentProxy = proxyPlayer.GetComponent<RulesHandle>();
				m_playerWargearManager = proxyPlayer.GetComponent<WargearManager>();
				m_characterAttributes = m_inventoryCallbacks.GetCharacterAttributesToManage();
				foreach( Attribute attr in m_characterAttributes )
				{
					// The only reason to use items here is if we need to know the level of an item in order to find and get the attribute which we need the manager to provide
					// data about.
					// There are two methods we can use to get the default value for the attribute.  We can see if there's an override, and call the override callback,
					// otherwise we can simply go to the RulesMixin and get the modifier.  This is convenient for things that don't do cool dynamic things but have a data
					// value which we just use.
					if(attr.attributeOverrideCallback != null) {
						attr.originalValue = attr.attributeOverrideCallback.Invoke(proxyPlayer);
						attr.adjustedValue = attr.originalValue;
					}
					else {
						attr.originalValue = m_playerEquipmentProxy.RulesMixin.GetModifier(attr.type);
						attr.adjustedValue = attr.originalValue;
					}
				} // end foreach attr in attributes list to manage
			}
		}

		/// <summary>
		/// Sets the state of a Inventory given a category. Also
		/// looks for all of the weapons that belong to that category and initializes them.
		/// </summary>
		/// <param name="ih">Inventory component handler.</param>
		private void ProcessInventoryHandler(InventoryComponentHandler ih) 
		{
			if( !m_inventoryCallbacks.ProcessInventoryHandlerGameSide(ih) )
			{
				foreach(InventoryCategory invCategory in ih.categories ) {
					IEnumerable<Wargear> queriedGear = new List<Wargear>();
					
					// fetch the wargear of the appropriate tag and slot
					for(int i=0; i<invCategory.wargearSlotCriteria.Length; i++) {
						string slot = invCategory.wargearSlotCriteria[i];
						List<Wargear> tempGear = new List<Wargear>();
						// TryGetValue sets tempGear to null when the key is missing, which is why
						// the null check follows.
						m_IndexedGear.TryGetValue(slot, out tempGear);
						if( tempGear != null ) {
							queriedGear = queriedGear.Union(tempGear);
						}
					}
					
					IEnumerable<Wargear> tagQueriedGear = new List<Wargear>();
					for(int i=0; i<invCategory.wargearTagCriteria.Length; i++) {
						string tag = invCategory.wargearTagCriteria[i];
						List<Wargear> tempGear = new List<Wargear>();
						m_IndexedGear.TryGetValue(tag, out tempGear);
						if( tempGear != null ) {
							tagQueriedGear = tagQueriedGear.Union( tempGear );
						}
					}
					
					IEnumerable<Wargear> gearList1 = queriedGear;
					IEnumerable<Wargear> gearList2 = tagQueriedGear;
					List<Wargear> gearList = null;
					// If both slot and tag criteria match something, the result is the gear that
					// meets both. If only one side matches, that side is used as it is. Example:
					// slot finds {A,B} and tag finds {B,C}, giving {B}. Slot finds {A,B} and tag
					// finds nothing, giving {A,B}.
					if( gearList1.Count() > 0 && gearList2.Count() > 0 )
						gearList = (gearList1.Intersect(gearList2)).ToList();
					else
						gearList = (gearList1.Union(gearList2)).ToList();
					
					invCategory.FilteredWargear = new List<Wargear>();
					invCategory.FilteredItemStatuses = new List<ItemStatus>();
					// itemStatuses is read by the same index as gearList, so the callback must
					// return at least one status per gear entry, in the same order.
					List<ItemStatus> itemStatuses = m_inventoryCallbacks.DetermineItemStatuses( gearList, m_characterOwnedGear );
					List<InventoryStates> stateCriteria = new List<InventoryStates>(invCategory.stateCriteria);
					for(int j=0; j<gearList.Count; j++) {
						// Only entries whose state is in the category's stateCriteria and that
						// have a locName are kept. FilteredWargear and FilteredItemStatuses are
						// filled together so their indices stay paired.
						if( stateCriteria.Contains( (InventoryStates)itemStatuses[j].state ) && gearList[j].locName != null ) {
							invCategory.FilteredWargear.Add( gearList[j] );
							invCategory.FilteredItemStatuses.Add( itemStatuses[j] );
						}
					}
				}
			}
		}

		/// <summary>
		/// Tags and slot names share one dictionary, so a tag and a slot with the same string are
		/// merged into one list. Gear is added again on each call, so calling Initialize twice
		/// duplicates entries.
		/// </summary>
		private void IndexWargear()
		{
			List<Wargear> gear = RulesManager.Instance().GetAllOfType<Wargear>();
			foreach( Wargear g in gear ) {
				foreach( string tag in g.tags ) {
					if( !m_IndexedGear.ContainsKey(tag) ) {
						m_IndexedGear.Add( tag, new List<Wargear>() );
					}
					m_IndexedGear[tag].Add(g);
				}

				foreach( EquipmentSlot slot in g.slots ) {
					if( !m_IndexedGear.ContainsKey(slot.slot) ) {
						m_IndexedGear.Add( slot.slot, new List<Wargear>() );
					}
					m_IndexedGear[slot.slot].Add(g);
				}
			}
		}

		public List<Attribute> GetAttributes()
		{
			return m_characterAttributes;
		}

		/// <summary>
		/// This method is the client adapter for changing tabs in the store page.  It performs several behaviors:
		/// 
		/// * Sets current item index to 0, so that the client is not going to get out of bounds or otherwise weird
		///    current items.
		/// 
		/// * Sets the activehandler and associated properties to the new variables.
		/// 
		/// * Builds the attributes and model because the ICH that's about to get set active is the one that
		///    is going to be reviewed, and thus the model and applicable stats need to be modified.
		/// </summary>
		/// <param name="category"></param>
		public void SetCategory(int category, InventoryComponentHandler ich)
		{
			// The category index changes before SetCurrentItem runs, so item 0 is checked and its
			// attributes are generated against the new category.
			ich.SetCurrentCategoryIndex(category);
			this.SetCurrentItem(0, ich, false);
			m_activeHandler.PopulateComponent();
		}

		public List<ItemStatus> GetCategoryStatuses() 
		{
			return m_activeHandler.CurrentCategory().FilteredItemStatuses;
		}

		private float DetermineModifierValueOfGear(Wargear gear, ModifierType mt)
		{
			float attributeModifierAmount = 0f;

			foreach( Status status in gear.statusList )
			{
				foreach( Modifier statusModifier in status.modifierList )
				{
					if( statusModifier.type == mt )
					{
						attributeModifierAmount += statusModifier.value;
					}
				}				
			}

			return attributeModifierAmount;
		}


		/// <summary>
		/// A Client will call this method when it changes the index of the item icons shown to the player by means of a swipe.  This method will process
		/// data which needs refreshed on a swipe action, and then re-set the product info in case pricing is dynamic.
		/// </summary>
		/// <param name="item">Item.</param>
		/// <param name="ich">Ich.</param>
		public void SetCurrentItem(int item, InventoryComponentHandler ich, bool refreshPlayerModel = true) 
		{
			m_previousHandler = m_activeHandler;
			m_previousHandlerItemIndex = m_activeHandlerItemIndex;
			m_activeHandler = ich;
			m_activeHandlerItemIndex = item;

			// Returns after the active handler and index are updated, so later getters return null
			// for this out-of-range selection.
			if(m_activeHandler == null || m_activeHandler.CurrentCategory() == null || m_activeHandler.CurrentCategory().FilteredWargear.Count <= m_activeHandlerItemIndex)
				return; // preempt crash from MOJOSI-152
			ItemStatus itemStatus = ich.CurrentCategory().FilteredItemStatuses[item];
			int itemStatusState = itemStatus.state;

			// States missing from the client's state info are skipped here. InvokeItem indexes
			// without this check.
			if(m_itemStateInfo.ContainsKey((InventoryStates)itemStatusState)) { // client code may not adhere to using all or any item states, whack to right state if it is
				m_itemStateInfo[(InventoryStates)itemStatusState].OnSelected();
			} 
			
			// Refresh the attributes and the model
			GenerateAttributesAndModelForSelectedItem( refreshPlayerModel );

			m_inventoryCallbacks.PopulateAttributes(m_characterAttributes);
		}

		public void SetCurrentItemState(InventoryStates state)
		{
			InventoryCategory ic = m_activeHandler.CurrentCategory();
			ItemStatus itemStatus = ic.FilteredItemStatuses[m_activeHandlerItemIndex];
			Wargear wargear = ic.FilteredWargear[m_activeHandlerItemIndex];
			// Passing by ref does not rebind anything here. The same ItemStatus instance in the
			// category is changed in place.
			SetItemState( ref itemStatus, wargear, state );

			ProcessInventoryHandler(m_activeHandler);
			m_activeHandler.PopulateComponent();

			// The change is saved right away, after the handler has been refiltered so it reflects
			// the new state.
			m_inventoryCallbacks.SavePlayerGearAndPurchases(m_characterOwnedGear, m_playerPurchases);
		}

		public void SetItemState(ref ItemStatus itemStatus, Wargear itemGear, InventoryStates state)
		{
			itemStatus.state = (rint)state;
			// Consumed only sets the state. It skips the equipped-list repair, the adding to owned
			// gear and the timers.
			if(state == InventoryStates.Consumed) {
				return;
			}
			WargearManager mgr = m_playerWargearManager;
			List<string> caseSensitiveEquipmentList = new List<string>(mgr.EquipmentModule.GetEquipmentList());
			// The count is taken once so that an item added below is not rescanned in this pass.
			int count = m_characterOwnedGear.Count; // we ADD new items to m_characterOwnedGear so dont refresh it in the loop test.
			for( int i=0; i<count; i++ )
			{
				ItemStatus item = m_characterOwnedGear[i];
				// Preempt wonky states where the equipped state got set non-persistently and the save routine never flushed the
				//  SaveCharacterGear object PlayerPrefs to disk.
				if(item.state == ((int)InventoryStates.Equipped) && !caseSensitiveEquipmentList.Contains(item.name)) {
					item.state = ((int)InventoryStates.Owned);
				}
				
				// do the same as above except for upgrading owned gear, and we need to maintain the upgrade state as we remove the item
				// from the equippped gear list.
				if(item.state == ((int)InventoryStates.UpgradingEquipped) && !caseSensitiveEquipmentList.Contains(item.name)) {
					item.state = ((int)InventoryStates.UpgradingOwned);
				}
			}
			
			ItemStatus characterOwnedItem = null;
			characterGearLookup.TryGetValue(itemGear.id, out characterOwnedItem);
			// The check is by reference, so a status object with the same name but a different
			// instance is added again and replaces the lookup entry for that id.
			if( !m_characterOwnedGear.Contains( itemStatus ) )
			{
				characterOwnedItem = itemStatus;
				OnItemObtained(characterOwnedItem);
				m_characterOwnedGear.Add( characterOwnedItem );
				if(characterGearLookup.ContainsKey(itemGear.id)){
					characterGearLookup.Remove(itemGear.id);
				}
				characterGearLookup.Add(itemGear.id,characterOwnedItem);
				
			}
			// characterOwnedItem is null here if the item was already owned but has no lookup
			// entry. The timer assignments would then throw.
			if(state == InventoryStates.InDelivery && itemGear.deliverytime > 0)
			{
				characterOwnedItem.TimeStart = DateTime.Now;
				characterOwnedItem.TimeEnd = (DateTime.Now).AddSeconds(itemGear.deliverytime);
			}
			else if(state == InventoryStates.UpgradingOwned
			        || state == InventoryStates.UpgradingEquipped)
			{
				// issue 3282 - so I need to fix this so that if an upgrade was partially done and the player used credit cards
				// to buy out the rest of the time, we shouldn't reset the clock to zero and make the player wait the full time.
				//
				// So I'll need to do some stuff to see if the timeframe is zero or negative
				TimeSpan span = (characterOwnedItem.TimeEnd.Subtract(DateTime.Now));
				var secondsDiff = span.TotalSeconds;
				// A timer that has not run out is kept, so the remaining upgrade time is not
				// restarted. Only an expired or unset end time gets a fresh duration.
				if( secondsDiff <= 0 )
				{
					characterOwnedItem.TimeStart = DateTime.Now;
					double newTimeToUpgrade = GameLogicFunctions.GenerateUpgradeTime(itemStatus.level, itemGear);
					characterOwnedItem.TimeEnd = (DateTime.Now).AddSeconds(newTimeToUpgrade);
				}
			}
		}

		// Gets the current item in the current category
		public Wargear GetCurrentItem()
		{
			// Same bounds guard as SetCurrentItem. Null means there is no handler, no category, or
			// the index is past the end.
			if(m_activeHandler != null && m_activeHandler.CurrentCategory() != null && m_activeHandler.CurrentCategory().FilteredWargear.Count > m_activeHandlerItemIndex)
				return m_activeHandler.CurrentCategory().FilteredWargear[m_activeHandlerItemIndex];
			else
				return null;
		}

		public ItemStatus GetCurrentItemStatus()
		{
			if(m_activeHandler != null && m_activeHandler.CurrentCategory() != null && m_activeHandler.CurrentCategory().FilteredWargear.Count > m_activeHandlerItemIndex)
				return m_activeHandler.CurrentCategory().FilteredItemStatuses[m_activeHandlerItemIndex];
			else
				return null;
		}

		public int GetCurrentItemIndex() {
			return m_activeHandlerItemIndex;
		}
		
		public List<Wargear> GetCategoryWargearList() 
		{
			// Returns null for an out-of-range index even when the category has items.
			if(m_activeHandler != null && m_activeHandler.CurrentCategory() != null && m_activeHandler.CurrentCategory().FilteredWargear.Count > m_activeHandlerItemIndex)
				return m_activeHandler.CurrentCategory().FilteredWargear;
			else
				return null;
		}

		public InventoryComponentHandler GetCurrentInventoryComponentHandler()
		{
			return m_activeHandler;
		}

		public void EquipCurrentItem() 
		{
			Wargear gear = this.GetCurrentItem();
			ItemStatus status = this.GetCurrentItemStatus();
			WargearManager mgr = m_playerWargearManager;
			mgr.EquipmentModule.Equip(gear.name,status.level,status.maxLevel);
		}

		public void UnequipCurrentItem() 
		{
			Wargear gear = this.GetCurrentItem();
			WargearManager mgr = m_playerWargearManager;
			mgr.EquipmentModule.UnEquip(gear.name);
		}

		/*
		 * This Method is functionally equivalent to setting the current item index to the current item index.
		 * It will also generate the attributes and model.
		 */
		public void RefreshCurrentItem()
		{
			SetCurrentItem(m_activeHandlerItemIndex, m_activeHandler, false);
		}

		public void InvokeItem(ItemStatus  currentItem)
		{
			if(currentItem != null) {
				// Throws KeyNotFoundException if the client's state info has no entry for this
				// state.
				ItemStateInfo itemAction = m_itemStateInfo[ (InventoryStates)currentItem.state ];
				itemAction.OnInvoked(); // you must add something to the  m_itemStateInfo dictionary,
			}
		}

		/// <summary>
		/// The purpose of this method is to provide view-state information to the client-code, so the client code can
		/// change attribute views as though they had bought the item.
		/// 
		/// Ex: PC has a shotgun equipped, with 100 shell capacity.  The user clicks "cycle gun" and gets a rifle, which has 
		/// 50 shell capacity.  The store might want to show that the player's attribute "Shell Cap" is "decreasing" by 50, 
		/// even if the player has not yet bought the weapon, so that the player can get a view into what will happen if he
		/// does click equip.
		/// 
		/// This method supports the possibility that a client is using multiple level data points, as in an Upgrade store, where the original attribute of an item is
		/// recorded, then that item might get upgraded in the store (called bought), then the client code can optionally re-cache the 'originalAttributeValue'
		/// with the 'adjusted' value data, and then play around with 'equip' 'unequip' etc and you'll see the views of the adjusted attributes.  I hope
		/// that makes sense.
		/// </summary>
		/// <param name="refreshPlayerModel"></param>
		private void GenerateAttributesAndModelForSelectedItem( bool refreshPlayerModel )
		{
			if(m_characterAttributes == null)
				return;

			Wargear gear = null;
			ItemStatus status = null;
			gear = m_activeHandler.CurrentCategory().FilteredWargear[m_activeHandlerItemIndex];
			status = m_activeHandler.CurrentCategory().FilteredItemStatuses[m_activeHandlerItemIndex];

			// Consumables leave the attributes holding their earlier values and do not equip
			// anything on the proxy.
			if(gear.archetype.Equals("Consumable")) { 
				return;
			}

			WargearManager mgr = m_playerWargearManager;
			
			// Cache the original levels
			for( int i=0; i<m_characterAttributes.Count; i++)
			{
				Attribute attr = m_characterAttributes[i];
				if(attr.attributeOverrideCallback != null) {
					attr.originalValue = attr.attributeOverrideCallback.Invoke(m_playerEquipmentProxy.gameObject);
				}
				else {
					attr.originalValue = m_playerEquipmentProxy.RulesMixin.GetModifier(attr.type);
				}
			}

			// Equipping the previewed item changes the proxy's modifiers, so the original values
			// have to be read before this call and the adjusted values after it.
			mgr.EquipmentModule.Equip(gear.name,status.level, status.maxLevel);

			// we dont want to do this inside the ICH populate
			// This should be called on every new item in the cover flow so as to update the power and armor scores!
			if(refreshPlayerModel) {
				m_inventoryCallbacks.RefreshModel();
			}

			// Cache the chnaged levels
			for( int i=0; i<m_characterAttributes.Count; i++)
			{
				Attribute attr = m_characterAttributes[i];
				if(attr.attributeOverrideCallback != null) {
					attr.adjustedValue = attr.attributeOverrideCallback.Invoke(m_playerEquipmentProxy.gameObject);
				}
				else {
					attr.adjustedValue = m_playerEquipmentProxy.RulesMixin.GetModifier(attr.type);
				}
				
			}

			// We were having problems with weapons disappearing in our game's use case, but in any case
			// we've seized the opportunity to provide some failure-case resilience.
			for( int i=0; i<m_characterOwnedGear.Count; i++ )
			{
				ItemStatus item = m_characterOwnedGear[i];
				if(item.state == ((int)InventoryStates.Equipped) || item.state == ((int)InventoryStates.UpgradingEquipped)) {
					WargearInstance wi = mgr.EquipmentModule.GetEquipmentByName(item.name);
					if(wi == null || wi.level != item.level)
						mgr.EquipWargear(item.name,item.level,item.maxLevel);
				}
			}
		}

		/// <summary>
		/// This is a helper method that a client code can use to simplify the application of gear in a proxy player.  This will yield
		/// data in a format that a call to WargearManager.EquipWargear can use.
		/// </summary>
		/// <param name="itemStatusses"></param>
		/// <returns></returns>
		public static List<string> ExtractListOfEquippedGear(List<CommonInventoryManager.ItemStatus> itemStatusses)
		{
			List<string> returnValue = new List<string>();
			foreach(CommonInventoryManager.ItemStatus itemStatus in itemStatusses) {
				if(itemStatus.state == ((int)CommonInventoryManager.InventoryStates.Equipped) || itemStatus.state == ((int)CommonInventoryManager.InventoryStates.UpgradingEquipped)) {
					returnValue.Add(itemStatus.name);
				}
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// Call this method every so often, but not too often, maybe every 10 seconds perhaps.  Put it where ever is appropriate for client code.  Call it at
		/// app startup too, since the items could have delivered while the player was not in the app.  This method will react to all newly owned items.
		/// It will update in game attribute levels, update lookup tables, and activate popups if the item is in-line.
		/// </summary>
		public void UpdateInventoryStatuses()
		{
			bool itemsChanged = false;
			foreach(ItemStatus currentItem in m_characterOwnedGear){
				// Update the state of all Game Weapons
				// Note: by placing this logic here, we're making some serious assumptions about the workflow.  We're assuming the following:
				// <workflow>
				// A physical item is what is purchased
				// The prices listed are correct
				// The store is open
				// 
				// Therefore you must find a different approach if any of those three aren't true.  This approach can't handle
				// virtual goods or Steam-purchased goods because it assumes that the item WILL be delivered by this method.
				// </workflow>
				if(currentItem.TimeEnd <= System.DateTime.Now)
				{
					if(currentItem.state == (int)InventoryStates.InDelivery)
					{
						itemsChanged = true;
						ItemStatus viewedItemStatus = GetCurrentItemStatus();
						if(viewedItemStatus != null && viewedItemStatus.name.Equals(currentItem.name))
						{
							// Zero delivery time equips the item and marks it Equipped. Any other
							// delivery time marks it Owned. Both branches apply only while it is
							// the item being viewed.
							if(GetCurrentItem().deliverytime == 0)
							{
								EquipCurrentItem();
								SetCurrentItemState(InventoryStates.Equipped);
							}
							else
							{
								currentItem.state = ((int)InventoryStates.Owned);
							}
							RefreshCurrentItem();
						}
						else 
						{
							// Items that are not being viewed become NewlyDelivered, so the client
							// can tell they arrived while the player was away.
							currentItem.state = ((int)InventoryStates.NewlyDelivered);	
						}
					}
					else if(currentItem.state == (int)InventoryStates.UpgradingEquipped)
					{
						itemsChanged = true;
						Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>( currentItem.name, caseSensitive: true );
						// Upgrades finish by adding the rank value to the stored level and to the
						// live equipped instance. Equipped returns to Equipped, and owned returns
						// to Owned.
						currentItem.level += GameLogicFunctions.GenerateItemUpgradeRankValue( gear, currentItem );

						// NOTE: MOJOSI-100
						//  This method will update equipped items even if they aren't viewed, but if they are equipped we'll go ahead and do that
						WargearInstance item = m_playerWargearManager.EquipmentModule.GetEquipmentByName(currentItem.name);
						if(item != null)
						{
							item.LevelSet(currentItem.level);
						}
						currentItem.state = (int)InventoryStates.Equipped;

					}
					else if(currentItem.state == (int)InventoryStates.UpgradingOwned)
					{
						itemsChanged = true;
						Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>( currentItem.name, caseSensitive: true );
						currentItem.level += GameLogicFunctions.GenerateItemUpgradeRankValue( gear, currentItem );
						WargearInstance item = m_playerWargearManager.EquipmentModule.GetEquipmentByName(currentItem.name);
						if(item != null)
						{
							item.LevelSet(currentItem.level);
						}
						
						currentItem.state = (int)InventoryStates.Owned;
					}					
				}				
			}
	
			// If any gear item change states, save it and update any component handler CData.
			if(itemsChanged)
			{
				m_inventoryCallbacks.RefreshItemStatuses();
				m_inventoryCallbacks.SavePlayerGearAndPurchases(m_characterOwnedGear, m_playerPurchases);
			}
		}
		
		/// <summary>
		/// This method will cause whatever ICHs have been registered to be updated and re-populated, in case the states of owned gear have changed such that
		/// the data in the ICHs needs to be refreshed.
		/// </summary>
		public void UpdateInventoryComponentHandlers() 
		{
			foreach(KeyValuePair<string,InventoryComponentHandler> kvp in m_componentHandlers) {
				// The handler registered as "Store" is skipped here. Refresh it with
				// UpdateInventoryComponentHandler.
				if( kvp.Key.Equals("Store") )
					continue;
				UpdateInventoryComponentHandler( kvp.Value );
			}
		}
		
		/// <summary>
		/// This method does the same replacement of updateInventoryComponentHandlers, but for just one ICH.
		/// </summary>
		/// <param name="ichToUpdate"></param>
		public void UpdateInventoryComponentHandler(InventoryComponentHandler ichToUpdate) 
		{
			ProcessInventoryHandler(ichToUpdate);
			ichToUpdate.PopulateComponent();
		}

		/**
		 * The CIM executes logic for determining which status a piece of wargear should be updated to.  One of the things it
		 * does is, when sending data to ICHs, it uses the characterOwnedGear list of ItemStatuses inside the ProcessInventoryHandler
		 * method.  Just as long as it's not slowing things down, you can work around any need to modify currently-processing ICHs
		 * or other flaws that might be introduced by 'refreshing' PC data in GameManager, by ensuring that the PC gear data, proxy character object,
		 * and PC purchase data are updated, which replaces the references to this session's data with the current PC data, and can then be saved to
		 * persisted storage right away.  You shouldn't need to recall the initialize method if you use this one, since the ICHs already exist
		 * and can be refreshed by the CIM and ProcessInventoryHandler logic.
		 */
		public void UpdatePlayerGearAndProxy(GameObject proxyPlayer, List<ItemStatus> playerGear) 
		{
			// cache player owned gear
			m_characterOwnedGear = playerGear;
			
			// clear lookup and build new one
			characterGearLookup.Clear();
			int itemCount = playerGear.Count;
			for(int i=0; i<itemCount; i++)
			{
				ItemStatus currentItemStatus = playerGear[i];
				Wargear currentGear = Rules.RulesManager.Instance().GetByName<Wargear>( currentItemStatus.name, caseSensitive: true );
				// Add throws on a duplicate Wargear id, unlike Initialize, which keeps the first
				// entry.
				characterGearLookup.Add(currentGear.id, currentItemStatus);
			}
			
			// This might cause issues if there are dynamic stats such as MOJOSI-51's call for dynamic health based in part on PC strength score.
			// Just make sure there's not an issue when dynamic gear attribute behavior happens.
			SetupProxyPlayer(proxyPlayer);
		}

		public void UpdatePlayerPurchases( string itemPurchased, int numberOfPurchases = 1)
		{
			if (m_playerPurchases.ContainsKey (itemPurchased)) {
				m_playerPurchases[itemPurchased].numberOfPurchases += numberOfPurchases;
			} else {
				Purchases newPurchase = new Purchases(numberOfPurchases);
				m_playerPurchases.Add(itemPurchased, newPurchase);					
			}
		}

		/// <summary>
		/// If any code needs to know if a certain piece of Wargear has been bought by the PC, say for a buy n get one free promotion of some kind.
		/// </summary>
		/// <returns>The item been purchased.</returns>
		/// <param name="itemName">Item name.</param>
		public bool HasItemBeenPurchased(string itemName)
		{
			// An entry with a count of zero or less counts as not purchased.
			return ( m_playerPurchases.ContainsKey(itemName) && m_playerPurchases[itemName].numberOfPurchases > 0 );
		}
		
		/// <summary>
		/// returns an inventory component handler matching teh given name, or null if there is no ICH registered against that name.
		/// </summary>
		/// <returns>The IC hby name.</returns>
		/// <param name="ichName">Ich name.</param>
		public InventoryComponentHandler GetICHByName(string ichName) 
		{
			InventoryComponentHandler retValue = null;
			if( m_componentHandlers.ContainsKey(ichName) ) {
				retValue = m_componentHandlers[ichName];
			}
			
			return retValue;
		}
	}
}
