/// <summary>
/// Where a stored purchase is: started and not yet confirmed, confirmed, or refused.
/// </summary>
public enum StoredTransactionState
{
	InProgress,
	Succeeded,
	Failed
}
