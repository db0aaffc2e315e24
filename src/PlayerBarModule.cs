using System.Collections;
using UnityEngine;

/// <summary>
/// The bar showing the player's currencies and boosts. Each value is shown in the label element
/// named for it; missing elements are skipped, so a bar may show only some of them.
/// </summary>
public class PlayerBarModule : ModuleContext
{
	// Time a currency count takes to run from its old value to its new one.
	public float countDuration = 1.0f;

	private Coroutine m_currencyCount;

	// The currencies show from the start; the screen fills the boosts, with their capacities where it knows them.
	void Start()
	{
		RefreshPlayerStats();
	}

	/// <summary>
	/// Shows everything the bar has.
	/// </summary>
	public void AutoPopulate()
	{
		RefreshPlayerStats();
		RefreshBoosts();
	}

	public void RefreshPlayerStats()
	{
		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		SetCurrencyCount(pd.loot);
		SetPremiumCount(pd.premiumCurrency);
		SetValue("pvpCurrencyValue", pd.pvpCurrency);
	}

	public void RefreshBoosts()
	{
		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		SetValue("healthBoostValue", BoostCount(pd, "hp"));
		SetValue("enrageBoostValue", BoostCount(pd, "r"));
		SetValue("grenadeBoostValue", BoostCount(pd, "g"));
	}

	public void SetCurrencyCount(int count)
	{
		if (m_currencyCount != null)
		{
			StopCoroutine(m_currencyCount);
			m_currencyCount = null;
		}
		SetValue("currencyValue", count);
	}

	/// <summary>
	/// Counts the shown currency up (or down) from one value to the other.
	/// </summary>
	public void SetCurrencyCount(int fromCount, int toCount)
	{
		SetCurrencyCount(fromCount);
		if (gameObject.activeInHierarchy)
		{
			m_currencyCount = StartCoroutine(CountCurrency(fromCount, toCount));
		}
		else
		{
			SetValue("currencyValue", toCount);
		}
	}

	public void SetPremiumCount(int count)
	{
		SetValue("premiumCurrencyValue", count);
	}

	private IEnumerator CountCurrency(int fromCount, int toCount)
	{
		float elapsed = 0f;
		while (elapsed < countDuration)
		{
			SetValue("currencyValue", (int)Mathf.Lerp(fromCount, toCount, elapsed / countDuration));
			yield return null;
			elapsed += Time.deltaTime;
		}
		SetValue("currencyValue", toCount);
		m_currencyCount = null;
	}

	private static int BoostCount(PlayerData pd, string boost)
	{
		int count = 0;
		pd.boosts.TryGetValue(boost, out count);
		return count;
	}

	private void SetValue(string elementName, int value)
	{
		GameObject element = GetElement(elementName, true);
		UILabel label = element != null ? element.GetComponent<UILabel>() : null;
		if (label != null)
		{
			label.text = value.ToString();
		}
	}
}
