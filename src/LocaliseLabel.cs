using UnityEngine;
using TalviNia;

/// <summary>
/// Shows a localised string, by id, in a label: the parent label when one is set, otherwise the
/// label on this object.
/// </summary>
public class LocaliseLabel : MonoBehaviour
{
	[SerializeField]
	private string m_locID = string.Empty;
	private UILabel m_parentLabel;

	public string locID
	{
		get { return m_locID; }
		set
		{
			m_locID = value;
			Refresh();
		}
	}

	public UILabel parentLabel
	{
		get { return m_parentLabel; }
		set
		{
			m_parentLabel = value;
			Refresh();
		}
	}

	void Start()
	{
		Refresh();
	}

	private void Refresh()
	{
		UILabel label = m_parentLabel != null ? m_parentLabel : GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(m_locID))
		{
			label.text = LocManager.Instance.GetLocString(m_locID);
		}
	}
}
