using UnityEngine;

/// <summary>
/// The store panel of the inventory screen, which also shows the rewards of the last mission:
/// each mode has its own header, and the category list shows only in store mode.
/// </summary>
public class StoreRewardsPanelModule : ModuleContext
{
	public void SetPanelStore(bool show)
	{
		SetActive("store_header", show);
	}

	public void SetPanelReward(bool show)
	{
		SetActive("reward_header", show);
	}

	public void ActivateCategoryList()
	{
		SetActive("category_list", true);
	}

	public void HideCategoryList()
	{
		SetActive("category_list", false);
	}

	private void SetActive(string elementName, bool active)
	{
		GameObject element = GetElement(elementName, true);
		if (element != null)
		{
			element.SetActive(active);
		}
	}
}
