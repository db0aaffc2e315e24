using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows the store transactions left unfinished by an earlier session. LoadPendingTransactions
/// picks them out of the saved transaction data; Update (each frame, and between scenes) drops the
/// ones that have since been settled and then writes the transaction data.
/// </summary>
public class ResourceTransactionManager : Singleton<ResourceTransactionManager>
{
	private List<StoredTransaction> m_pendingTransactions = new List<StoredTransaction>();

	public void LoadPendingTransactions()
	{
		m_pendingTransactions.Clear();
		foreach (StoredTransaction transaction in GameManager.Instance.SavedData.StoredTransactionData.storedTransactions)
		{
			if (transaction.transactionState == (int)StoredTransactionState.InProgress)
			{
				m_pendingTransactions.Add(transaction);
			}
		}
		Debug.Log("[ResourceTransactionManager] Pending transactions: " + m_pendingTransactions.Count);
	}

	public void Update()
	{
		int settled = m_pendingTransactions.RemoveAll(t => t.transactionState != (int)StoredTransactionState.InProgress);
		if (settled > 0)
		{
			GameManager.Instance.SavedData.StoredTransactionData.AttemptSave();
		}
	}
}
