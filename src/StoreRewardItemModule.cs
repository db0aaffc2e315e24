using UnityEngine;

/// <summary>
/// An entry of the store grid: an inventory item with a buy button showing its price and
/// currency, or, for a mission reward, a take button; both call the screen's BuyItem. A free
/// item shows its VFX. The entry is picked with its select button, a child of the entry, as the
/// screen's ItemSelected expects of store entries.
/// </summary>
public class StoreRewardItemModule : InventoryItemModule
{
	public new void SetItemButtonGameObject(MonoBehaviour screenContext)
	{
		base.SetItemButtonGameObject(screenContext);
		UIEventTrigger trigger = GetElement<UIEventTrigger>("select_button");
		trigger.onRelease.Clear();
		trigger.onRelease.Add(new EventDelegate(screenContext, "ItemButtonOnRelease"));
	}

	public void SetItemName(string name, Color color)
	{
		UILabel label = GetLabel("Label");
		label.text = name;
		label.color = color;
	}

	public void SetVFXOn(bool on)
	{
		SetElementActive("free_vfx", on);
	}

	public void SetBuyButtonActive(bool active, InventoryScreenContext screen)
	{
		SetButton("buy_button", active, screen);
	}

	public void SetRewardButtonActive(bool active, InventoryScreenContext screen)
	{
		SetButton("reward_button", active, screen);
	}

	public void SetBuyValue(string value)
	{
		GameObject element = GetElement("buy_value", true);
		UILabel label = element != null ? element.GetComponent<UILabel>() : null;
		if (label != null)
		{
			label.text = value;
		}
	}

	public void SetBuyButtonIcon(GameConst.CurrencyEnum currencyType)
	{
		SetElementActive("currency_icon", currencyType == GameConst.CurrencyEnum.CURRENCY);
		SetElementActive("premium_currency_icon", currencyType == GameConst.CurrencyEnum.PREMIUM_CURRENCY);
		SetElementActive("pvp_currency_icon", currencyType == GameConst.CurrencyEnum.PVP_CURRENCY);
		SetElementActive("free_label", currencyType == GameConst.CurrencyEnum.FREE);
	}

	private void SetButton(string elementName, bool active, InventoryScreenContext screen)
	{
		GameObject element = GetElement(elementName, true);
		if (element == null)
		{
			return;
		}
		element.SetActive(active);
		UIButton button = element.GetComponent<UIButton>();
		if (button != null)
		{
			button.onClick.Clear();
			button.onClick.Add(new EventDelegate(screen, "BuyItem"));
		}
	}
}
