/*
 * Defines the contract that each platform store provider implements as a MonoBehaviour. Abstract
 * operations cover setup, payment checks, product queries, purchase, consumption and restore, and
 * each reports back through the delegates declared here. The three virtual methods do nothing by
 * default, so a provider that does not support interrupted transactions can ignore them.
 * GoogleStore overrides all three to keep the transaction log and the purchase callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// Base class for the platform specific store providers
	/// </summary>
	public abstract class StoreCallbacks : MonoBehaviour
	{
		/// <summary>
		/// GoogleStore calls this with Successful right away when its inventory is already cached
		/// and no query is needed.
		/// </summary>
		public delegate void AllProductsRestoredCallback(StoreManager.PurchaseState state);
		/// <summary>
		/// GoogleStore reports false with an empty id when a consume fails.
		/// </summary>
		public delegate void ConsumeProductCallback(string uniqueID, bool consumed);
		public delegate void PurchaseProductCallback(string uniqueID, StoreManager.PurchaseState response);
		public delegate void RequestProductInfoCallback(List<StoreManager.StoreProduct> products);
		/// <summary>
		/// GoogleStore calls this once the revalidated transaction leaves InProgress, then clears
		/// it so it runs only once.
		/// </summary>
		public delegate void RevalidationCompleteCallback();
		public delegate void SaveTransactionDataCallback();
		public delegate void SetupForRevalidationCallback(string itemId);
		public delegate void StoreTransactionDataCallback(StoredTransaction trans);
		public delegate void UpdateTransactionDataCallback(string transactionId, StoredTransactionState newState);
		
		public abstract void Initialize();
		public abstract void Destroy();
		public abstract bool CanMakePayments();
		/// <summary>
		/// The callback may receive null when the query fails, and StoreManager then records zero
		/// products.
		/// </summary>
		public abstract void RequestProductInfo(string[] productIdentifiers, RequestProductInfoCallback callback);
		public abstract void PurchaseProduct(string uniqueid, PurchaseProductCallback callback);
		public abstract void ConsumeProduct(string uniqueid, ConsumeProductCallback callback);
		public abstract void RestoreAllPurchases(string[] productIdentifiers, PurchaseProductCallback callback, AllProductsRestoredCallback allProductsRestoredCB);
		public abstract string GetPaymentProvider();
		public abstract bool HasProductInventory(string productId);
		
		/// <summary>
		/// Sets up callbacks for revalidating transactions that have been interrupted
		/// </summary>
		public virtual void InitializeTransactionDataCallbacks(StoreTransactionDataCallback storeCallback,
		                                                       UpdateTransactionDataCallback updateCallback,
		                                                       SaveTransactionDataCallback saveCallback,
		                                                       SetupForRevalidationCallback revalidateCallback)
		{
		}
		
		/// <summary>
		/// Revalidates an interrupted transaction
		/// </summary>
		public virtual void RevalidateTransaction(StoredTransaction trans, RevalidationCompleteCallback callback)
		{
		}
		
		/// <summary>
		/// Sets up the single callback for purchase transactions
		/// </summary>
		public virtual void SetPurchaseCallback(PurchaseProductCallback callback)
		{
		}
	}
}
