// Stand-in for NGUI's BetterList (a list exposing its item count as size).
using System.Collections.Generic;

public class BetterList<T>
{
	readonly List<T> mList = new List<T>();

	public int size { get { return mList.Count; } }

	public T this[int i] { get { return mList[i]; } }

	public void Add(T item) { mList.Add(item); }
}
