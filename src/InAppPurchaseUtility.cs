/*
 * Wraps the store manager to buy and restore in-app products that are defined as Wargear rules.
 * LoadStore builds the product id list from every Wargear with a cash price, attaches a
 * GoogleStore component if none exists, and registers setup, transaction-data and purchase
 * callbacks. Every purchase result comes back through StorePurchaseCallback. It maps the lowercase
 * product id back to the Wargear, shows a result popup, and consumes items tagged
 * hardCurrencyPurchase. When consumption is confirmed, premium currency is granted and saved.
 * LoadStore must run before any purchase or restore, because it sets m_storeManager and fills the
 * static id map that the callbacks read.
 */
using System;
using System.Collections.Generic;
using TalviNia;
using Rules;
using UnityEngine;

public class InAppPurchaseUtility : Singleton<InAppPurchaseUtility>
{
    /// <summary>
    /// Signature of onSetupComplete, which receives this instance once store setup reports back.
    /// </summary>
    public delegate void InAppStoreEvent(InAppPurchaseUtility inAppUtility);

    private enum StoreStatus
    {
        NotLoaded = 0,
        Loading,
        Loaded
    }

    public InAppStoreEvent onSetupComplete;
    /// <summary>
    /// Starts as NotLoaded. StoreSetupComplete sets it to Loaded, or back to NotLoaded when no
    /// products were found, so a later LoadStore can try again.
    /// </summary>
    private StoreStatus m_loaded;
    private StoreManager m_storeManager;
    /// <summary>
    /// Callback supplied by the caller of PurchaseItem. It runs after StorePurchaseCallback has
    /// finished its own handling, and SetupForTransactionRevalidation clears it.
    /// </summary>
    private StoreManager.PurchaseProductCallback m_purchaseCallback;
    /// <summary>
    /// Set by RestorePurchases and invoked once from PurchasesRestored.
    /// </summary>
    private StoreCallbacks.AllProductsRestoredCallback m_purchasesRestoredCallback;

    /// <summary>
    /// Source list for product ids. GetProductsList reads it, and Initialize or LoadStore refill it
    /// from the rules manager.
    /// </summary>
    private List<Wargear> wargear = new List<Wargear>();
    // Currently selected store item
    private Wargear m_curItem;

    private bool bVerbose = true;

    public static string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    /// <summary>
    /// True only after setup reported at least one product.
    /// </summary>
    public bool isLoaded
    {
        get
        {
            return m_loaded == StoreStatus.Loaded;
        }
    }

    /// <summary>
    /// Always re-reads the wargear before calling LoadStore. Once the store has been initialized, a
    /// second call only refreshes that list.
    /// </summary>
    public void Initialize()
    {
        // Force setting the wargear
        wargear = RulesManager.Instance().GetAllOfType<Wargear>();

        LoadStore();
    }

    public void Start()
    {
    }

    public void LoadStore()
    {
        // We may load after we unload.  In this case, we don't have any wargear to load from
        if (wargear.Count == 0)
        {
            wargear = RulesManager.Instance().GetAllOfType<Wargear>();
        }

        // Only a NotLoaded store goes on, so the store manager is not initialized twice. The
        // wargear refill above still happens before this check.
        if (m_loaded != StoreStatus.NotLoaded)
            return;

        // get store items names from the wargear entity
        string[] storeItems = GetProductsList();

        StoreCallbacks gStore = null;
        // Cached here and used by every purchase, consume and restore call in this class.
        m_storeManager = StoreManager.Instance;

        // An existing GoogleStore component on the manager's object is reused as it is. Only a
        // newly added one gets the public key set.
        gStore = StoreManager.Instance.gameObject.GetComponent<GoogleStore>();
        if (gStore == null)
        {
            gStore = StoreManager.Instance.gameObject.AddComponent<GoogleStore>();
            GoogleStore androidStore = gStore as GoogleStore;
            androidStore.SetPublicKey(publicKey);
        }
        // Initialize the store
        StoreManager.Instance.Initialize(gStore, storeItems, (StoreManager.ProductsInitializedCallback)StoreSetupComplete);
        // Routes the store's transaction records into the game's saved data, using the four
        // handlers below.
        StoreManager.Instance.InitializeTransactionDataCallbacks((StoreCallbacks.StoreTransactionDataCallback)StoreTransactionData, 
                                                                 (StoreCallbacks.UpdateTransactionDataCallback)UpdateTransactionData,
                                                                 (StoreCallbacks.SaveTransactionDataCallback)SaveTransactionData,
                                                                 (StoreCallbacks.SetupForRevalidationCallback)SetupForTransactionRevalidation);
        // Installs the default purchase handler. The store calls it for purchases it reports
        // without a per-call callback.
        m_storeManager.SetPurchaseCallback(new StoreManager.PurchaseProductCallback(StorePurchaseCallback));
    }

    /// <summary>
    /// Adds a store transaction to the saved list. UpdateTransactionData changes a record's state
    /// by transaction id, and SaveTransactionData asks the saved data to persist.
    /// </summary>
    private void StoreTransactionData(StoredTransaction trans)
    {
        GameManager.Instance.SavedData.StoredTransactionData.AddTransaction(trans);
    }

    private void UpdateTransactionData(string transactionId, StoredTransactionState newState)
    {
        GameManager.Instance.SavedData.StoredTransactionData.UpdateTransaction(transactionId, newState);
    }

    private void SaveTransactionData()
    {
        GameManager.Instance.SavedData.StoredTransactionData.AttemptSave();
    }

    /// <summary>
    /// Prepares a revalidated transaction so that StorePurchaseCallback can handle it. It searches
    /// the purchase screen's categories for the Wargear whose name equals itemId, then makes that
    /// the current item. Afterwards it reinstalls the default purchase callback and clears the
    /// caller callback, so the result resets the inventory item state instead of reaching an old
    /// caller.
    /// </summary>
    private void SetupForTransactionRevalidation(string itemId)
    {
        // NOTE: If this proves to be a problem, we should change this to setup a flag in teh inapputility and have
        // the store button handle this the next time the player hist the store up.

        GameObject purchaseScreenContext = GameObject.Find("PurchaseScreen");

        if (purchaseScreenContext != null)
        {
            bool bItemFound = false;

            // find the category for this product
            UIGrid storeItemGrid = purchaseScreenContext.GetComponent<UIGrid>();
            if (storeItemGrid != null)
            {
                int storeCatCount = storeItemGrid.transform.childCount;

                InventoryComponentHandler invComponentHandler = purchaseScreenContext.GetComponentInChildren<InventoryComponentHandler>();

                // The grid's child count is used as the number of categories. Each category is
                // selected in turn so that its Wargear list can be read.
                for (int catIndex = 0; catIndex < storeCatCount; catIndex++)
                {
                    if (CommonInventoryManager.Exists)
                    {
                        CommonInventoryManager.Instance.SetCategory(catIndex, null);
                        List<Wargear> categoryItems = CommonInventoryManager.Instance.GetCategoryWargearList();
                        int catItemCount = categoryItems.Count;
                        for (int itemIndex = 0; itemIndex < catItemCount; itemIndex++)
                        {
                            Wargear catItem = categoryItems[itemIndex];
                            // This is an exact, case-sensitive name comparison. The first match
                            // wins.
                            if (catItem.name == itemId)
                            {
                                m_curItem = catItem;
                                if (invComponentHandler != null)
                                {
                                    // The index passed here is the item's position inside the
                                    // selected category, not a global index.
                                    CommonInventoryManager.Instance.SetCurrentItem(itemIndex, invComponentHandler, false);
                                }
                                bItemFound = true;
                                break;
                            }
                        }
                    }
                    // Leaves the category loop once the item is found, so the matched category
                    // stays selected.
                    if (bItemFound)
                        break;
                }
            }
        }
        else
        {
            Debug.LogError("[IAPUtility] SetupForTransactionRevalidation: PurchaseScreenContext is null. This is safe but not intended. Find out what happened.");
        }

        m_storeManager.SetPurchaseCallback(new StoreManager.PurchaseProductCallback(StorePurchaseCallback));
        m_purchaseCallback = null;
    }
    /// <summary>
    /// Stores the callback and the current item before anything else, so StorePurchaseCallback can
    /// use them. A consumable that the store already holds is reported as Successful straight away,
    /// without a new store purchase. If payments are unavailable, nothing further happens and the
    /// callback is not called.
    /// </summary>
    public void PurchaseItem(Wargear item, StoreManager.PurchaseProductCallback callback)
    {
        m_purchaseCallback = callback;

        // If this is a consumable product and we already own it, simulate a response as if we've purchased it.
        m_curItem = item;
        
        // Make the purchase
        if (item.consumable && m_storeManager.HasProductInventory(item.name))
        {
            StorePurchaseCallback(item.name, StoreManager.PurchaseState.Successful);
        }
        else if (m_storeManager.CanMakePayments())
        {
            m_storeManager.PurchaseProduct(item.name, new StoreManager.PurchaseProductCallback(StorePurchaseCallback));
        }
    }
    /// <summary>
    /// Looks up the Wargear by id. An unknown id does nothing and never calls the callback.
    /// </summary>
    public void PurchaseItem(int id, StoreManager.PurchaseProductCallback callback)
    {
        Wargear item = RulesManager.instance.GetByID<Wargear>(id, true);
        if (item != null)
        {
            PurchaseItem(item, callback);
        }
    }
    /// <summary>
    /// Same as the id overload, but looks the Wargear up by name.
    /// </summary>
    public void PurchaseItem(string itemName, StoreManager.PurchaseProductCallback callback)
    {
        Wargear item = RulesManager.instance.GetByName<Wargear>(itemName, true);
        if (item != null)
        {
            PurchaseItem(item, callback);
        }
    }

    //Called from store menu ui
    public void RestorePurchases(StoreCallbacks.AllProductsRestoredCallback callback)
    {
        // Restores every product in the current list. RestorePurchaseCallback runs for each
        // restored product, and PurchasesRestored runs once at the end.
        m_purchasesRestoredCallback = callback;
        
        //for every item
        m_storeManager.RestoreAllProductPurchases(GetProductsList(), (StoreManager.PurchaseProductCallback)RestorePurchaseCallback, PurchasesRestored);
    }

    // Called when store setup is complete.
    void StoreSetupComplete(int numProductsFound)
    {
        // Mark the store as available for use.
        if (numProductsFound == 0)
        {
            Debug.LogError("[IAPUtility] No products were retrieved from store");
            m_loaded = StoreStatus.NotLoaded;
        }
        else
        {
            m_loaded = StoreStatus.Loaded;
        }

        if (onSetupComplete != null)
            onSetupComplete(this);
    }

    /// <summary>
    /// Static map from lowercase product id to the Wargear's own name. GetProductsList rebuilds it,
    /// and both purchase callbacks use it to turn store ids back into rule names.
    /// </summary>
    private static Dictionary<string, string> productMixedCase = new Dictionary<string, string>();
    // Called when a purchase has been completed
    void StorePurchaseCallback(string uniqueid, StoreManager.PurchaseState response)
    {
        // For example, a store id "RareCache" or "rarecache" both map back to the rule name
        // "RareCache", which was registered in GetProductsList.
        string wargearName = productMixedCase[uniqueid.ToLower()];
        var item = RulesManager.Instance().GetByName<Wargear>(wargearName, true);
        if (item == null)
        {
            Debug.LogError("Failed to get warGearItem for uniqueId = '" + uniqueid.ToLower() + "'");
            return;
        }
        // For example, an item value of 500 gives "500 " followed by the upper-cased localized
        // currency name. This text is the popup's extra info line.
        string gdsCurrencyAmount = Convert.ToString(item.value) + " ";

        var hardCurrencyRule = LocManager.Instance.GetLocString("hard_currency_id");
        string currencyString = gdsCurrencyAmount + hardCurrencyRule.ToUpper();

        // Show results
        if (response == StoreManager.PurchaseState.Successful || response == StoreManager.PurchaseState.AlreadyOwned)
        {
            // AlreadyOwned is shown as a failed transaction and goes through ProcessFailure. That
            // path consumes hardCurrencyPurchase items, so they can be bought again.
            if (response == StoreManager.PurchaseState.AlreadyOwned)
            {
                PurchaseResultsPopup(LocManager.Instance.GetLocString("transaction_failed_id"),
                                 LocManager.Instance.GetLocString("already_owned_id"),
                                 currencyString,
                                 item.icon);
                ProcessFailure(item);
            }
            else
            {
                PurchaseResultsPopup(LocManager.Instance.GetLocString("transaction_successful_id"),
                                 LocManager.Instance.GetLocString("transaction_successful_body_id"),
                                 currencyString,
                                 item.icon);
                ProcessPurchase(item);
            }

            // Paranoid about uniqueId not being valid here if there is a bug.
            if (!string.IsNullOrEmpty(uniqueid) && !string.Equals(item.name, uniqueid, StringComparison.OrdinalIgnoreCase))
            {
                Debug.LogError("[IAPUtility] User switched item mid-transaction - should prevent this");
            }
        }
        else
        {
            string description;
            description = LocManager.Instance.GetLocString("transaction_failed_body_id");
            // With no network, the generic failure text is replaced by the no-internet message.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                description = LocManager.Instance.GetLocString("transaction_failed_noInternet_id");
            }

            PurchaseResultsPopup(LocManager.Instance.GetLocString("transaction_failed_id"),
                                 description,
                                 currencyString,
                                 item.icon);
            ProcessFailure(item);
        }

        // The purchaseCallback is a secondary place to do work after a purchase attempt
        if (m_purchaseCallback != null)
        {
            m_purchaseCallback(uniqueid, response);
        }
        else if (CommonInventoryManager.Instance.GetCurrentItem() != null)
        {
            // With no caller callback the current inventory item, if there is one, is reset to purchasable here.
            CommonInventoryManager.Instance.SetCurrentItemState(CommonInventoryManager.InventoryStates.Purchaseable);
        }
    }

    /// <summary>
    /// For hardCurrencyPurchase items, this consumes the product with no callback, so no currency
    /// is granted. Other items are left as owned.
    /// </summary>
    void ProcessFailure(Wargear item)
    {
        if (item.tags.Contains("hardCurrencyPurchase"))
        {
            // Consume purchases if they're consumable
            m_storeManager.ConsumeProduct(item.name, null);
        }
        else
        {
            // Keep the purchase
        }
    }

    /// <summary>
    /// Records one purchase of the item in the inventory manager when it exists. For
    /// hardCurrencyPurchase items, the premium currency comes later, from
    /// StoreConsumeHardCurrencyCallback, and only if consumption succeeds.
    /// </summary>
    void ProcessPurchase(Wargear item)
    {
        if (CommonInventoryManager.Exists)
            CommonInventoryManager.Instance.UpdatePlayerPurchases(item.name, 1);

        if (item.tags.Contains("hardCurrencyPurchase"))
        {
            // Consume purchases if they're consumable
            m_storeManager.ConsumeProduct(item.name, (StoreCallbacks.ConsumeProductCallback)StoreConsumeHardCurrencyCallback);
        }
        else
        {
            // Keep the purchase
        }
    }

    void ProcessSoftCurrencyPurchase()
    {
        // The loot total before the grant is captured so the player bar can move from the old
        // count to the new one.
        int origLoot = GameManager.Instance.SavedData.PersistentPlayerData.loot;

        //std currency is soft currency - it is earned/unlocked vs purchased.
        KeyValueData cost = new KeyValueData("cost", "type");
        // standard wargear cost id are unimportant for currency bundles
        GameLogicFunctions.AppendCurrencyToKeyValueData(ref cost, (int)m_curItem.value);
        // Grants soft currency equal to the current item's value, then saves.
        GameLogicFunctions.GiveCurrency(cost, true);

        //save
        GameManager.Instance.Save();

        // find playerBar to update the ui
        GameObject purchaseScreenContext = GameObject.Find("PurchaseScreen");
        if (purchaseScreenContext == null)
        {
            // When the purchase screen is absent, this falls back to the general screen context to
            // find the player bar.
            purchaseScreenContext = GameObject.Find("ScreenContext");
        }
        if (purchaseScreenContext == null)
        {
            Debug.LogError("[IAPUtility] ProcessSoftCurrencyPurchase: PurchaseScreenContext is null. This is safe but not intended.");
            return;
        }
        PlayerBarModule playerbar = purchaseScreenContext.GetComponentInChildren<PlayerBarModule>();
        playerbar.SetCurrencyCount(origLoot, GameManager.Instance.SavedData.PersistentPlayerData.loot);
        playerbar.SetPremiumCount(GameManager.Instance.SavedData.PersistentPlayerData.premiumCurrency);
    }

    /// <summary>
    /// Grants premium currency equal to the matched Wargear's value and saves. After that it
    /// reports the store product to analytics, when the store has information for it.
    /// </summary>
    void ProcessHardCurrencyPurchase(string uniqueId)
    {
        string wargearName = productMixedCase[uniqueId.ToLower()];
        var item = RulesManager.Instance().GetByName<Wargear>(wargearName, true);

        if (item != null)
        {
            KeyValueData cost = new KeyValueData("cost", "type");
            GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref cost, (int)item.value);
            GameLogicFunctions.GiveCurrency(cost, false);
            GameManager.Instance.Save();

            StoreManager.StoreProduct storeItem = StoreManager.Instance.GetProductInfo(item.name);
            if (storeItem != null)
                CarnageAnalytics.ItemPurchased(PelreTor.Localytics.Instance, storeItem);
        }
    }

    public void PurchaseResultsPopup(string title, string description, string extrainfo, string icon)
    {
        // Every result uses the same popup id, "purchase_results", with OK and Cancel buttons. The
        // title, description and extra info are already localized by the caller.
        PopupManager.PopupInfo info = new PopupManager.PopupInfo("purchase_results", title, description, extrainfo, 100, 100, false, false, true, -1, -1, string.Empty, "loc_id", PopupManager.ButtonsEnabled.OK_CANCEL, icon, null);
        PopupManager.Instance.RequestPopup(info);
    }

    #region Callbacks
    void StoreConsumeCallback(string uniqueid, bool consumed)
    {
        // *NOTE: You MUST call ConsumePurchase on your StoreManager for CONSUMABLE PRODUCTS on Android.
        // - Failure to do so will mean that the product cannot ever be purchased again.
        // - Ensure that the item actually supports consuming via Google Play Dev Console
    }

    /// <summary>
    /// Currency is granted only when the store confirms consumption. An unconsumed result grants
    /// nothing.
    /// </summary>
    void StoreConsumeHardCurrencyCallback(string uniqueid, bool consumed)
    {
        if (consumed)
        {
            ProcessHardCurrencyPurchase(uniqueid);
        }
    }

    // Callback for restoring purchases
    void RestorePurchaseCallback(string uniqueid, StoreManager.PurchaseState response)
    {
        ModuleContext purchaseScreenContext = ModuleContext.GetModule("PlayerBar", true);
        purchaseScreenContext.GetComponent<PlayerBarModule>().AutoPopulate();
    }

    // All purchases attempted to be restored have been verified
    void PurchasesRestored(StoreManager.PurchaseState state)
    {
        m_purchasesRestoredCallback(state);
    }
    #endregion

    #region Utility

    /// <summary>
    /// Returns "currencycode" first, followed by the lowercase names of wargear whose cashprice is
    /// not 0. It also rebuilds productMixedCase. For example, "RareCache" priced 3 and "Sword"
    /// priced 0 give ["currencycode", "rarecache"]. Two names that differ only in case make
    /// Dictionary.Add throw.
    /// </summary>
    private string[] GetProductsList()
    {
        List<string> wargearItems = new List<string>();

        // Add olso convenient to add the currency code for ease of back end GDS use
        wargearItems.Add("currencycode");

        productMixedCase.Clear();
        foreach (Wargear wargearItem in wargear)
        {
            if (wargearItem.cashprice != 0)
            {
                productMixedCase.Add(wargearItem.name.ToLower(), wargearItem.name);
                wargearItems.Add(wargearItem.name.ToLower());
            }
        }

        return wargearItems.ToArray();
    }

    /// <summary>
    /// Returns the Wargear set by the last purchase or revalidation, or null if neither has
    /// happened.
    /// </summary>
    public Wargear GetCurrentItem()
    {
        return m_curItem;
    }
    #endregion
}
