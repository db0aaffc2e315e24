using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// A class that contains all the data regarding a transaction, to be put into our persistency
/// table and saved into local memory as well
/// </summary>
public class StoredTransaction
{
	public string itemId;
	public string productId;
	public string transactionId;
	public string transactionReceipt;
	/// <summary>
	/// Stored as an int so it can be persisted; cast back to StoredTransactionState when read.
	/// </summary>
	public int transactionState;
	
	public StoredTransaction( string _itemId, string _productId, string _transactionId, string _transactionReceipt,
	                         StoredTransactionState _transactionState )
	{
		itemId = _itemId;
		productId = _productId;
		transactionId = _transactionId;
		transactionReceipt = _transactionReceipt;
		transactionState = (int) _transactionState;
	}
}

/// <summary>
/// Persistent holder variable for transaction data classes
/// </summary>
public class TransactionData : PersistenceManager.IPersistentDataObject
{
	public List<StoredTransaction>		storedTransactions;
	bool dirty = false;
		
	//This determines if we show debug logs
	private bool verbose = true;
	
	public TransactionData()
	{
		storedTransactions = new List<StoredTransaction>();
	}
	
	/// <summary>
	/// Adds a transaction to the list of saved transactions
	/// </summary>
	public void AddTransaction( StoredTransaction newTransaction )
	{
		storedTransactions.Add( newTransaction );
		dirty = true;
		if (verbose)
		{
			Debug.Log ("[TransactionData] StoredTransationData: Added item " + newTransaction.itemId);
		}
	}
	
	/// <summary>
	/// Gets a transation based on a transactionID
	/// </summary>
	public StoredTransaction GetTransaction( string transactionId )
	{
		for( int count = storedTransactions.Count, i = 0; i < count; ++i )
		{
			StoredTransaction transaction = storedTransactions[i];
			
			// Returns the first match; AddTransaction does not reject duplicate ids.
			if( transaction.transactionId == transactionId )
			{
				return transaction;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Update an existing transaction with a new state
	/// </summary>
	public bool UpdateTransaction( string transactionId, StoredTransactionState newState )
	{
		for( int count = storedTransactions.Count, i = 0; i < count; ++i )
		{
			StoredTransaction transaction = storedTransactions[i];
					
			if( transaction.transactionId == transactionId )
			{
				if (verbose)
					Debug.Log ("[TransactionData] Updating transaction from " + (StoredTransactionState)transaction.transactionState + " to " + newState);
				
				//Update transaction
				transaction.transactionState = (int) newState;	
				
				dirty = true;
				
				return true;
			}
		}
		
		if (verbose)
			Debug.Log ("[TransactionData] UpdateTransaction: Failed to find requested transaction");
		
		//Couldn't Find Transaction
		return false;
	}

	/// <summary>
	/// Loops through the stored transactions and if any processes are InProcess (unfinished), call the revalidation
	/// process for those transactions and return true
	/// </summary>
	public bool CheckForUnfinishedTransactions (StoreCallbacks.RevalidationCompleteCallback revalidationCompleteCallback)
	{
		for( int count = storedTransactions.Count, i = 0; i < count; ++i )
		{
			StoredTransaction transaction = storedTransactions[i];
						
			// Only the first InProgress transaction is revalidated per call; callers call again
			// once revalidation completes to handle the next.
			if (transaction.transactionState == (int) StoredTransactionState.InProgress)
			{
				Singleton<StoreManager>.Instance.RevalidateTransaction(transaction, revalidationCompleteCallback);
				return true;
			}
		}
		
		return false;
	}
	
	public void OnLoadPersistentData(object data, int version)
	{
		Dictionary<string,object> dict = data as Dictionary<string,object>;
		if (verbose)
			Debug.Log("[TransactionData] Loading transaction data");

		if( dict != null )
		{
            // Throws if the key is missing; the loaded entries are added to whatever list is
            // already there.
            object[] storedTransactionData = dict["storedTransactions"] as object[];
			int numStoredTransactions = storedTransactionData.Length;
			
			if (verbose)
				Debug.Log("[TransactionData] Found transaction dictionary with " + numStoredTransactions + " entries");
			
			for (int count = 0; count < numStoredTransactions; ++count)
			{
				object transactionValue = storedTransactionData[count];
				Dictionary<string,object>transactionValues = transactionValue as Dictionary<string,object>;
				
				string itemId = Convert.ToString(transactionValues["itemId"]);
				string productId = Convert.ToString(transactionValues["productId"]);
				string transactionId = Convert.ToString(transactionValues["transactionId"]);
				string transactionReceipt = Convert.ToString(transactionValues["transactionReceipt"]);
				int transactionState = Convert.ToInt32(transactionValues["transactionState"]);
			
				if (verbose)
					Debug.Log("[TransactionData] Found stored transaction " + count + ": " + (StoredTransactionState) transactionState);
				
				//Create and initialize the stored transaction
				StoredTransaction transaction = new StoredTransaction(itemId, productId, transactionId, transactionReceipt,
				                                                      (StoredTransactionState) transactionState);
				
				//Add it to the vector
				storedTransactions.Add(transaction);
			}
		}
	}
	
	public void AttemptSave()
	{
		if (dirty)
		{
			if (verbose)
				Debug.Log ("[TransactionData] Saving TransactionData. Number of transactions: " + storedTransactions.Count);
			
			PersistenceManager.Instance.SaveObject(
				PersistenceManager.Instance.GetPath() + "Transactions.dat", 
				Singleton<GameManager>.Instance.SavedData.StoredTransactionData);
			// Cleared only after SaveObject returns, so a save that throws leaves the data marked
			// dirty.
			dirty = false;
		}
	}
}
