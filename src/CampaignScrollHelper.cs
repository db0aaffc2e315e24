using UnityEngine;

/// <summary>
/// Stores and restores the scroll of the campaign map: the local position of the dragged
/// transform (the map camera), in a CampaignScrollPosition the session keeps.
/// </summary>
public class CampaignScrollHelper : MonoBehaviour
{
	public Transform scrollTarget;

	private CampaignScrollPosition m_storage;

	/// <summary>
	/// Uses storage from now on; true when it already holds a position to restore.
	/// </summary>
	public bool RegisterScrollPositionStorage(CampaignScrollPosition storage)
	{
		m_storage = storage;
		return m_storage != null && m_storage.hasPosition;
	}

	public void StoreScrollPosition()
	{
		if (m_storage != null && scrollTarget != null)
		{
			m_storage.position = scrollTarget.localPosition;
			m_storage.hasPosition = true;
		}
	}

	public void RestoreScrollPosition()
	{
		if (m_storage != null && m_storage.hasPosition && scrollTarget != null)
		{
			scrollTarget.localPosition = m_storage.position;
		}
	}
}
