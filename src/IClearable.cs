/// <summary>
/// Base of objects kept in an ObjectPoolManager: Clear resets one before it is handed out again.
/// </summary>
public abstract class IClearable
{
	public abstract void Clear();
}
