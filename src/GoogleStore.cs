using UnityEngine;
using System;
using System.Collections.Generic;
using TalviNia;

/// <summary>
/// Used as a bucket for all Google callbacks
/// </summary>
public class GoogleStore : TalviNia.StoreCallbacks 
{		

	//callback handles
	private RequestProductInfoCallback productInfoCallback;
	/// <summary>
	/// Shared by purchases, restores and inventory re-checks; each call to PurchaseProduct or
	/// RestoreAllPurchases replaces it, so only the latest caller hears about a purchase result.
	/// </summary>
	private PurchaseProductCallback purchaseProductCallback;
	private ConsumeProductCallback consumeProductCallback;
	private AllProductsRestoredCallback allProductsRestoredCallback;
	
	//data callbacks
	private StoreTransactionDataCallback 	 storeTransactionDataCallback;
	private UpdateTransactionDataCallback 	 updateTransactionDataCallback;
	private SaveTransactionDataCallback		 saveTransactionDataCallback;
	private SetupForRevalidationCallback	 setupForRevalidationCallback;
	private RevalidationCompleteCallback	 revalidationCompleteCallback;
	private StoredTransaction				 m_revalidatedTransaction;	//the interrupted purchase being confirmed again
	
	//Member vars
	private GooglePurchase	mPurchaseCache;	//cache off the given values to use when the server call comes back
	private string			m_purchasingProductId;	//the product being bought, for a failure that brings no purchase
	private bool			m_bBillingIsSupported = false;
	/// <summary>
	/// Initialize only registers callbacks and starts billing when this is non-null, so
	/// SetPublicKey must run before Initialize.
	/// </summary>
	private string 			m_publicKey = null;
	
	/// <summary>
	/// Stays null until the first inventory query succeeds; HasProductInventory and
	/// consumeSucceeded index it without a null check.
	/// </summary>
	private List<GooglePurchase>  m_purchases;
	private List<GoogleSkuInfo>   m_skuInfos;
	private List<StoreManager.StoreProduct> m_products;
	
	//This determines if we show debug logs
	private bool bVerbose = true;
	
	

	/// <summary>
	/// Constructor
	/// </summary>
	public GoogleStore()
	{
		
	}
		
	#region Initialization and delegate management
	
	
	/// <summary>
	/// Registers all callback events
	/// </summary>
	private void RegisterCallbacks()
	{
		if (bVerbose)
			Debug.Log("Enabling Google Store Callbacks");
		
		GoogleIABManager.billingSupportedEvent     	   += billingSupportedCallback;
		GoogleIABManager.billingNotSupportedEvent  	   += billingNotSupportedCallback;
		GoogleIABManager.queryInventorySucceededEvent  += queryInventorySucceededCallback;
		GoogleIABManager.queryInventoryFailedEvent 	   += queryInventoryFailedCallback;
		GoogleIABManager.purchaseSucceededEvent        += purchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent           += purchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += consumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent    += consumeFailed;
	}
	
	
	/// <summary>
	/// Removes all callback events
	/// </summary>
	private void RemoveCallbacks()
	{			
		//Google In App
		GoogleIABManager.billingSupportedEvent     	   -= billingSupportedCallback;
		GoogleIABManager.billingNotSupportedEvent  	   -= billingNotSupportedCallback;
		GoogleIABManager.queryInventorySucceededEvent  -= queryInventorySucceededCallback;
		GoogleIABManager.queryInventoryFailedEvent 	   -= queryInventoryFailedCallback;
		GoogleIABManager.purchaseSucceededEvent        -= purchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent           -= purchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent    -= consumeFailed;
	}
	
	
	/// <summary>
	///  Creates the Google billing manager and initializes it with the public key
	/// </summary>
	public override void Initialize()
	{
		//If google store already exists, don't recreate it
		if( FindObjectOfType( typeof( GoogleIABManager ) ) == null )
		{
			if (bVerbose)
				Debug.Log("Creating GoogleIABManager");
			
			//Google In App
			Prime31.AbstractManager.initialize( typeof( GoogleIABManager ) );
			
			// Without a key no Google events are hooked up, so billing never reports as supported
			// and CanMakePayments stays false.
			if (m_publicKey != null)
			{
				// Callbacks are registered before init so the billingSupported event raised by
				// init is not missed.
				RegisterCallbacks();
				
				//Init Google store
				GoogleIAB.init( m_publicKey );
			}
		}
	}
	
	/// <summary>
	/// Sets up callbacks for revalidating transactions that have been
	/// interrupted
	/// </summary>
	public override void InitializeTransactionDataCallbacks (StoreTransactionDataCallback storeCallback, 
	                         								 UpdateTransactionDataCallback updateCallback,
	                         								 SaveTransactionDataCallback saveCallback,
	                         								 SetupForRevalidationCallback revalidationCallback)
	{
		storeTransactionDataCallback = storeCallback;
		updateTransactionDataCallback = updateCallback;
		saveTransactionDataCallback = saveCallback;
		setupForRevalidationCallback = revalidationCallback;
	}

	/// <summary>
	/// Setups up the single callback for purchase transactions
	/// </summary>
	public override void SetPurchaseCallback (PurchaseProductCallback callback)
	{
		//Don't overwrite call backs, that way restore can operate safely at the same time
		if (purchaseProductCallback == null)
			purchaseProductCallback = callback;
	}
	
	#endregion
	#region Configuration
	
	/// <summary>
	/// Unregisters delegates
	/// </summary>
	public override void Destroy()
	{
		RemoveCallbacks();		
	}
	
	
	/// <summary>
	/// Checks if Google Store has initialized
	/// </summary>
	/// <returns></returns>
	public override bool CanMakePayments()
	{
		return m_bBillingIsSupported;
	}	
		
	#endregion
	#region In App Purchase Methods
		
	//Request our product info from the google store
	public override void RequestProductInfo( string[] productIdentifiers, RequestProductInfoCallback callback )
	{
		productInfoCallback = callback;
		
		// When both caches are already filled, no new query is made and the caller gets the cached
		// products straight away.
		if( !queryInventory( productIdentifiers ) )
		{
			productInfoCallback( skuInfoToProductInfo( m_skuInfos ) );
		}
	}


	/// <summary>
	/// Begins a product transaction for the given item ID.
	/// </summary>
	public override void PurchaseProduct( string uniqueid, PurchaseProductCallback callback )
	{
		purchaseProductCallback = callback;
		// Identifiers are lower-cased to match the lower-cased SKUs sent in queryInventory.
		m_purchasingProductId = uniqueid.ToLower();
		GoogleIAB.purchaseProduct( uniqueid.ToLower() );
	}


	/// <summary>
	/// Consumes the product so that it can be purchased again.
	/// </summary>
	public override void ConsumeProduct( string uniqueid, ConsumeProductCallback callback )
	{
		consumeProductCallback = callback;
		GoogleIAB.consumeProduct( uniqueid.ToLower() );
	}

	/// <summary>
	/// Restore does not consume anything; it only re-runs the inventory query, whose callback
	/// confirms each unfinished purchase with the server.
	/// </summary>
	public override void RestoreAllPurchases (string[] productIdentifiers, PurchaseProductCallback callback, AllProductsRestoredCallback allProductsRestoredCB)
	{		
		purchaseProductCallback     = callback;
		allProductsRestoredCallback = allProductsRestoredCB;
		
		//We defered our purchase consumption, no need to check inventory
		if( !queryInventory( productIdentifiers ) )
			allProductsRestoredCallback(TalviNia.StoreManager.PurchaseState.Successful);
	}
	
	/// <summary>
	/// On this store an unfinished purchase stays in the player's inventory, and each inventory query sends those
	/// to the server again. The stored one is confirmed after the inventory answer being handled has done that:
	/// from its stored receipt, unless the store still holds it. The callback runs once the reply has settled it.
	/// </summary>
	public override void RevalidateTransaction(StoredTransaction trans, RevalidationCompleteCallback callback)
	{
		m_revalidatedTransaction = trans;
		revalidationCompleteCallback = callback;
		setupForRevalidationCallback(trans.itemId);
		Invoke("ConfirmRevalidatedTransaction", 0f);
	}

	private void ConfirmRevalidatedTransaction()
	{
		if (m_purchases != null && m_purchases.Exists(p => p.orderId == m_revalidatedTransaction.transactionId))
			return;
		// Server calls are answered in turn, so the cache is set for this reply only when it comes back
		GooglePurchase purchase = new GooglePurchase(JsonFx.Json.JsonReader.Deserialize(m_revalidatedTransaction.transactionReceipt) as Dictionary<string, object>);
		Singleton<OnlineManager>.Instance.ConfirmGooglePurchase(purchase, (response, error) => { mPurchaseCache = purchase; handleServerPurchaseConfirmation(response, error); });
	}

	private void Update()
	{
		if (revalidationCompleteCallback != null && m_revalidatedTransaction.transactionState != (int)StoredTransactionState.InProgress)
		{
			RevalidationCompleteCallback completed = revalidationCompleteCallback;
			revalidationCompleteCallback = null;
			completed();
		}
	}
	
	#endregion AppStore Handled Methods
			
	#region Product Info Accessor Methods
	
	public override string GetPaymentProvider()
	{
		return "GoogleStore";
	}
	
	public override bool HasProductInventory(string productId)
	{
		//cache off ALL IN LOWER CASE
		productId = productId.ToLower();
		
		//Loop over our purchases to ensure this item has been consumed
		for( int i = (m_purchases.Count - 1); i > -1; --i )
			if( m_purchases[i].productId == productId )
				return true;
		
		return false;
	}
	
	/// <summary>
	/// Sets the google public key which will be used to decrypt transactions
	/// </summary>
	public void SetPublicKey(string publicKey)
	{
		// The key is locked once billing is supported, so a later call cannot swap the key used by
		// the running session.
		if (!m_bBillingIsSupported)
		{
			m_publicKey = publicKey;
		}
	}
	
	#endregion
	#region Private Methods
	
	/// <summary>
	/// QueryInventory gathers the product information from the Google store.  It can be 
	/// run multiple times safely
	/// </summary>
	private bool queryInventory( string[] productIdentifiers )
	{
		// Returns false to mean no query was sent, so callers must answer their own callbacks from
		// the cache.
		if( m_purchases != null && m_skuInfos != null )
			return false;
		
		for( int i = (productIdentifiers.Length - 1); i > -1; --i )
		{
			//put to low case since Google Store seems to make our Sku Name lower case
			productIdentifiers[i] = productIdentifiers[i].ToLower();
		}
				
		GoogleIAB.queryInventory( productIdentifiers );
		return true;
	}

	#endregion
	#region GoogleIAB Callbacks

	private void billingSupportedCallback()
	{
		m_bBillingIsSupported = true;
		
		//Load the list of products from the store
		(Singleton<InAppPurchaseUtility>.Instance as InAppPurchaseUtility).LoadStore();
	}


	private void billingNotSupportedCallback( string reason )
	{
	}


	private void queryInventorySucceededCallback( List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos )
	{
		//Cache off the sku infos for later use
		m_skuInfos = skuInfos;
		
		//Convert the sku infos into store products
		m_products = skuInfoToProductInfo( m_skuInfos );
				
		//Update the product IAP window
		productInfoCallback(m_products);
		
		//Get the list of purchases for this consumable product
		m_purchases = purchases;
		
		//Process any transaction that has not yet been marked as succeeded in our transaction log
		for( int i = (m_purchases.Count - 1); i > -1; --i )
		{
			//Only process the transaction if it hasn't already been set as successful
			StoredTransaction trans = Singleton<GameManager>.Instance.SavedData.StoredTransactionData.GetTransaction(m_purchases[i].orderId);
				// A purchase is sent to the server again if it has no local record or its record
				// is InProgress or Failed.
				if( trans == null || trans.transactionState != (int)StoredTransactionState.Succeeded )
				{
					mPurchaseCache = m_purchases[i];
					// Every unfinished purchase overwrites mPurchaseCache in turn, so with two or
					// more the later server responses all use the last one.
					Singleton<OnlineManager>.Instance.ConfirmGooglePurchase( mPurchaseCache, new WWWCallHelper.CallResponse(handleServerPurchaseConfirmation) );
				}
		}
	}


	private void queryInventoryFailedCallback( string reason )
	{
		// A null list tells StoreManager to publish an empty product list and report zero
		// products.
		productInfoCallback(null);
	}


	private void purchaseSucceeded( GooglePurchase purchase )
	{
		mPurchaseCache = purchase;
		
		//Store the transaction data if we have a callback
		if (storeTransactionDataCallback != null)
		{
			// The product id is passed for both the item id and the product id.
			StoredTransaction trans = new StoredTransaction(purchase.productId, purchase.productId,
			                                                purchase.orderId, purchase.originalJson, 
			                                                StoredTransactionState.InProgress);
			
			storeTransactionDataCallback(trans);
		}
		
		// The transaction is stored as InProgress before the server call, so if the app stops
		// before a reply, the inventory re-check finds it and confirms it again.
		Singleton<OnlineManager>.Instance.ConfirmGooglePurchase(mPurchaseCache, new WWWCallHelper.CallResponse( handleServerPurchaseConfirmation ));
	}
	
	private void handleServerPurchaseConfirmation(object response, int error)
	{
		if (bVerbose)
			Debug.Log("handleServerPurchaseConfirmation");
		
		// The cast throws if the response is not a string-keyed dictionary; a null response is
		// skipped and no callback is raised.
		Dictionary<string, object> responseDict = (Dictionary<string, object>)response;
		if( responseDict != null )
		{	
				if (responseDict.ContainsKey("CurrencyCode") && responseDict.ContainsKey("CurrencyValue"))
				{
					if (bVerbose)
						Debug.Log ("GoogleStore - Returned " + responseDict["CurrencyCode"] + " Price:" + responseDict["CurrencyValue"].ToString());
				
						for( int i = (m_products.Count - 1); i > -1; --i )
						{
							// m_products only exists after a successful inventory query; the
							// server's value replaces the cost parsed from the store's price
							// string.
							if (m_products[i].identifier == mPurchaseCache.productId)
							{
									//store currency amount
									m_products[i].cost = Convert.ToSingle( responseDict["CurrencyValue"] );
							}
						}
				}
				else
				{
					if (bVerbose)
						Debug.Log ("GoogleStore - No Currency Code Price");
				}
			
				//Mark transaction as a success
				if (responseDict.ContainsKey("result") && Convert.ToInt32(responseDict["result"]) == 1)
				{
						// These delegates are only set by InitializeTransactionDataCallbacks and
						// are called here without a null check.
						updateTransactionDataCallback(mPurchaseCache.orderId, StoredTransactionState.Succeeded);
						saveTransactionDataCallback();
						purchaseProductCallback(mPurchaseCache.productId, TalviNia.StoreManager.PurchaseState.Successful);
				}
				//Already owned
				else if (responseDict.ContainsKey("result") && Convert.ToInt32(responseDict["result"]) == 2)
				{
					// Already owned does not change the stored transaction state.
					purchaseProductCallback(mPurchaseCache.productId, TalviNia.StoreManager.PurchaseState.AlreadyOwned);
				
				}
				else
				{
					updateTransactionDataCallback(mPurchaseCache.orderId, StoredTransactionState.Failed);
					saveTransactionDataCallback();
					purchaseProductCallback(mPurchaseCache.productId, TalviNia.StoreManager.PurchaseState.Failed);
				}
		}
		
	}
	
	private void purchaseFailed( string reason )
	{
		//Check for already consumed state and only consume products
		if (reason.Contains("Item Already Owned"))
		{
			purchaseProductCallback(m_purchasingProductId, TalviNia.StoreManager.PurchaseState.AlreadyOwned);
		}
		else
		{
			purchaseProductCallback(m_purchasingProductId, TalviNia.StoreManager.PurchaseState.Failed);
		}
	}


	private void consumeSucceeded( GooglePurchase purchase )
	{
		//Notify outside callback if it's valid
		if (consumeProductCallback != null)
			consumeProductCallback(purchase.productId, true);
		
		//Remove the consumed purchase from the local list
		for( int i = (m_purchases.Count - 1); i > -1; --i )
		{
			// Only the first match is removed, so the list keeps one entry per consume.
			if( m_purchases[i].productId == purchase.productId )
			{
				m_purchases.RemoveAt( i );
				
				break;
			}				
		}
	}


	private void consumeFailed( string reason )
	{
		//Notify outside callback if it's valid
		if (consumeProductCallback != null)
			consumeProductCallback(string.Empty, false);
	}
	
	private List<StoreManager.StoreProduct> skuInfoToProductInfo( List<GoogleSkuInfo> skuInfos )
	{
		List<StoreManager.StoreProduct> products = new List<StoreManager.StoreProduct>();
		
		foreach( GoogleSkuInfo skuInfo in skuInfos )
		{
			StoreManager.StoreProduct product = new StoreManager.StoreProduct();
			product.identifier = skuInfo.productId;
			product.price = skuInfo.price;
			product.cost = parsePriceToFloat(skuInfo.price);
			// Always set to "USD"; StoreManager replaces it when a "currencycode" product is
			// present.
			product.currencyCode = "USD";
			products.Add( product );
		}
		return products;
	}
	
	
	private float parsePriceToFloat(string price)
	{
		//remove non float parts from the price string
		System.Text.RegularExpressions.Regex regExp = new System.Text.RegularExpressions.Regex("[^\\d\\.\\,]");
		string sprice = regExp.Replace (price, string.Empty);
		
		//google can return different currency types, some of which will not parse correctly when converting
		//to a float, and will have ',' instead of decimal points
		int decimalChar = sprice.LastIndexOf(',');
		
		//if the comma is in the two spots before the end of the string, change it to a '.'
		if (decimalChar != -1 && (sprice.Length - 1) - (decimalChar) == 2)
		{
			char[] tempCharArray = sprice.ToCharArray();
			tempCharArray[decimalChar] = '.';
			sprice = new string(tempCharArray);
		}
		
		// float.Parse uses the current culture and throws on an empty or badly formed string,
		// which stops the whole product conversion.
		return float.Parse(sprice);
	}
	
	#endregion
}
