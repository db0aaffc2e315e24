using UnityEngine;

/// <summary>
/// The sell button of the inventory details: the price the selected item sells for and the
/// currency it is paid in.
/// </summary>
public class BuySellModule : ModuleContext
{
	public void HideBuySellButton()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the button with the price; the currency icon only when asked for.
	/// </summary>
	public void SetSellInfo(bool showCurrencyIcon, string price)
	{
		gameObject.SetActive(true);
		SetLabel("sell_value", price);
		SetElementActive("currency_icon", showCurrencyIcon);
	}

	public void SetSellIcon(GameConst.CurrencyEnum currencyType)
	{
		GameObject element = GetElement("currency_icon", true);
		UISprite icon = element != null ? element.GetComponent<UISprite>() : null;
		if (icon != null)
		{
			icon.spriteName = "icon_" + currencyType.ToString().ToLower();
		}
	}
}
