using System.Collections.Generic;

/// <summary>
/// A fixed-size pool: the constructor makes every object up front. Create hands out a cleared
/// object, or null when all are in use; Destroy clears one and returns it to the pool.
/// </summary>
public class ObjectPoolManager<T> where T : IClearable
{
	private Stack<T> m_free;

	public ObjectPoolManager(IObjectCreator<T> creator, int size)
	{
		m_free = new Stack<T>(size);
		for (int i = 0; i < size; ++i)
		{
			m_free.Push(creator.Create());
		}
	}

	public T Create()
	{
		if (m_free.Count == 0)
		{
			return null;
		}
		return m_free.Pop();
	}

	public void Destroy(T item)
	{
		item.Clear();
		m_free.Push(item);
	}
}
