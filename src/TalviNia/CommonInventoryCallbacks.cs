using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// Abstract hook set that game code supplies to the inventory manager. Initialize calls
	/// GetItemStateInfo at once, and SetupProxyPlayer calls GetCharacterAttributesToManage only
	/// when a proxy player is given. DetermineItemStatuses and ProcessInventoryHandlerGameSide run
	/// each time a handler is processed.
	/// </summary>
	public abstract class CommonInventoryCallbacks : ScreenContext
	{
		/// <summary>
		/// This is a function that a creator can provide if they want to override the default behavior of managing the status of gear.
		/// the use case is where you don't want everything manually added to the inventory, and you want each item slot to be capable of having
		/// an empty item slot with a Lock icon.
		/// 
		/// PC Might own the sword, but you don't want the Sword in the second [shield/holster/etc] slot, because you want that slot to use
		/// the Dagger icon, or the Lock icon.
		/// 
		/// PC Might be row 7, and therefore deemed nameworthy enough to warrant a rank icon that shows his row position.
		/// </summary>
		/// <param name="availableGear"></param>
		/// <param name="playerOwnedGear"></param>
		/// <returns></returns>
		public abstract List<CommonInventoryManager.ItemStatus> DetermineItemStatuses(
			List<Rules.Wargear> availableGear,
			List<CommonInventoryManager.ItemStatus> playerOwnedGear);

		/// <summary>
		/// This is a callback function that the game-code can use to look at transform elements to which a creator would not have direct access but which
		/// nonetheless control game behavior which the creator can influence with inventory behavior.
		/// 
		/// For example, many games allow for weapons and attachments to appear on the models.  ICHs are designed such that they are not disposed of when this call
		/// returns false, so you can use this callback to grab GameObects off of the character and provide an approach for showing/hiding pieces.
		/// 
		/// If you don't need anything fancy here, you can just use the GearDupesModelRepresentation class and pass information in via the itemXXXName attributes.
		/// </summary>
		/// <param name="ich"></param>
		/// <returns></returns>
		public abstract bool ProcessInventoryHandlerGameSide(InventoryComponentHandler ich);

		/// <summary>
		/// This is kind of a data set that we're recommending you use to decide how
		/// to pack your art texture.  In iOS and Android, especially on low-network speeds, you may not want
		/// to roll all the sprites up into one.  Instead use this callback to test the value of a given
		/// ItemStatus object and determine how you want to reference that data.
		/// You should also be able to use this to supply the pack names.
		/// 
		/// A way we are doing it in the SoccerMan project:  the downloader looks for textures
		/// to which 'Purchaseable' 'Rentable' 'Owned' etc, or 'Locked' lead, and gets those textures.
		/// </summary>
		/// <returns></returns>
		public abstract Dictionary<CommonInventoryManager.InventoryStates, CommonInventoryManager.ItemStateInfo> GetItemStateInfo();		

		/// <summary>
		/// You can use this to return a list of attributes that you want to have manage as Wargear items process.  These are things
		/// such as HP and Attack power that would most be manifested on the character as the source of the action.
		/// </summary>
		/// <returns></returns>
		public abstract List<CommonInventoryManager.Attribute> GetCharacterAttributesToManage();

		/// <summary>
		/// When processing any given category, we have to determine what index to start on.  We don't want to necessarily automatically start with item 0, because
		/// then the player might not see that he's already using something.  Therefore, we may want to pass in a list of each IC's ItemStatus objects, find out
		/// if there's an 'equipped' piece of gear or a 'purchaseable' or 'rentable' object, hence need the full list of ItemStatii, then this data can be used to
		/// ensure the player gets the current item on initial view.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public abstract int DetermineCurrentItem(List<CommonInventoryManager.ItemStatus> items);
		
		/// <summary>
		/// This callback will provide any client code which is managing attributes a list of attributes to update.  When the manager switches items in the store, it
		/// will capture viewed attributes and send that data back to the client code to do things with, such as updating UIs.
		/// 
		/// This data is generated dynamically and provides at minimum original and adjusted attribute level values, as well as pointers to methods that will return
		/// the original and adjusted attribute levels.
		/// </summary>
		/// <param name="attributes"></param>
		public abstract void PopulateAttributes(List<CommonInventoryManager.Attribute> attributes);

		/// <summary>
		/// Any time data about an item's statuses change, such as delivery timer info updated, this callback will be called so that the client code can call for the
		/// inventory manager to send pops to the InventoryComponentHandlers and update the stateInfo's throughout all categories.
		/// </summary>
		public abstract void RefreshItemStatuses();

		/// <summary>
		/// SavePlayerGearAndPurchases is a callback that tells the client code that the manager has been adjusting gear statii, and that the client code should
		/// go forth and manage those changes.
		/// </summary>
		/// <param name="playerGear"></param>
		public abstract void SavePlayerGearAndPurchases(List<CommonInventoryManager.ItemStatus> playerGear, 
		                                                Dictionary<string, CommonInventoryManager.Purchases> playerPurchases);

		/// <summary>
		/// This method should use whatever approach the client code has determined is useful for refreshing the model after the wargear system has applied
		/// changes.  Client is responsible for being sure modifying the actual models, not the ribbed doppelgangers or VisualizationModels, that way the
		/// stuff appears on all models of that character you give them when they spawn for duels, multiplayer games, etc.
		/// </summary>
		public abstract void RefreshModel();

		/// <summary>
		/// If the client code has not given the Threshold Store a class that controls the inventory manager, you can use this method to give it the InventoryManager
		/// singleton so that it can call AddInventoryCategories and MarkPendingPurchase.
		/// </summary>
		public abstract CommonInventoryManager GetInventoryManager();
	}
}
