using UnityEngine;

/// <summary>
/// The upgrade part of the inventory details: the upgrade button with its price, time and the
/// level the item reaches, the "max level" note, or the skip-the-wait button while upgrading.
/// </summary>
public class UpgradeModule : ModuleContext
{
	public void HideUpgradeButton()
	{
		Show(false, false, false);
	}

	public void SetAtMaxLevel()
	{
		Show(false, false, true);
	}

	/// <summary>
	/// Shows what an upgrade would cost without letting it start (items not yet owned).
	/// </summary>
	public void DisableUpgradeButton(string price, string time)
	{
		SetUpgradeInfo(price, time, string.Empty);
		SetButtonEnabled("upgrade_button", false);
	}

	public void SetUpgradeInfo(string price, string time, string level)
	{
		Show(true, false, false);
		SetButtonEnabled("upgrade_button", true);
		SetLabel("upgrade_price", price);
		SetLabel("upgrade_time", time);
		SetLabel("upgrade_level", level);
	}

	public void SetSkipUpgradeCost(string price)
	{
		Show(false, true, false);
		SetLabel("skip_price", price);
	}

	private void Show(bool upgrade, bool skip, bool maxLevel)
	{
		SetElementActive("upgrade_button", upgrade);
		SetElementActive("skip_button", skip);
		SetElementActive("max_level", maxLevel);
	}

	private void SetButtonEnabled(string elementName, bool enabled)
	{
		GameObject element = GetElement(elementName, true);
		UIButton button = element != null ? element.GetComponent<UIButton>() : null;
		if (button != null)
		{
			button.isEnabled = enabled;
		}
	}
}
