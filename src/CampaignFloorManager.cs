using UnityEngine;

/// <summary>
/// The floors (maps) of the campaign screen: one child GameObject each, named after the map, of
/// which only the current one is shown.
/// </summary>
public class CampaignFloorManager : Singleton<CampaignFloorManager>
{
	public GameObject[] floors = new GameObject[0];

	private int m_currentFloor = 0;

	public int GetCurrentFloor()
	{
		return m_currentFloor;
	}

	/// <summary>
	/// The current floor's name, which is also the localisation id of its title.
	/// </summary>
	public string GetCurrentFloorName()
	{
		return floors.Length > m_currentFloor ? floors[m_currentFloor].name : string.Empty;
	}

	/// <summary>
	/// Shows the floor at index and hides the others; an index with no floor is ignored.
	/// </summary>
	public void ShowFloor(int index)
	{
		if (index < 0 || index >= floors.Length)
		{
			Debug.LogWarning("[CampaignFloorManager] No floor " + index);
			return;
		}

		m_currentFloor = index;
		for (int i = 0; i < floors.Length; ++i)
		{
			if (floors[i] != null)
			{
				floors[i].SetActive(i == index);
			}
		}
	}

	public void ShowFloor(string floorName)
	{
		for (int i = 0; i < floors.Length; ++i)
		{
			if (floors[i] != null && floors[i].name == floorName)
			{
				ShowFloor(i);
				return;
			}
		}
		Debug.LogWarning("[CampaignFloorManager] No floor " + floorName);
	}
}
