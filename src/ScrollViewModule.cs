using UnityEngine;

/// <summary>
/// A scrolling list: items are made from a prefab under the grid child and laid out by it.
/// </summary>
public class ScrollViewModule : ModuleContext
{
	private UIGrid m_grid;
	private UIScrollView m_scrollView;

	private UIGrid Grid
	{
		get
		{
			if (m_grid == null)
			{
				m_grid = GetComponentInChildren<UIGrid>(true);
			}
			return m_grid;
		}
	}

	public GameObject AddItem(GameObject prefab)
	{
		return NGUITools.AddChild(Grid.gameObject, prefab);
	}

	public void RemoveAll()
	{
		Transform items = Grid.transform;
		for (int i = items.childCount - 1; i >= 0; --i)
		{
			GameObject item = items.GetChild(i).gameObject;
			// Unparented at once, so a Reposition in the same frame no longer lays it out.
			item.transform.parent = null;
			Destroy(item);
		}
	}

	/// <summary>
	/// Lays the items out again and scrolls back to the top.
	/// </summary>
	public void Reposition()
	{
		Grid.Reposition();
		if (m_scrollView == null)
		{
			m_scrollView = GetComponentInChildren<UIScrollView>(true);
		}
		if (m_scrollView != null)
		{
			m_scrollView.ResetPosition();
		}
	}
}
