using UnityEngine;

/// <summary>
/// The sparkle effects of one UI element. They follow the sparkle manager: shown when it starts
/// sparkling the element's name (this object's name unless one is set), hidden when it stops.
/// </summary>
public class UISparkle : MonoBehaviour
{
	public delegate void OnUISparkleDelegate(bool show, int index);

	public string sparkleName;
	public GameObject[] sparkles = new GameObject[0];

	private ISparkleManager m_sparkleManager;

	private string SparkleName
	{
		get { return string.IsNullOrEmpty(sparkleName) ? gameObject.name : sparkleName; }
	}

	void Start()
	{
		m_sparkleManager = Singleton<GameManager>.Instance.GetInterface<ISparkleManager>();
		if (m_sparkleManager != null)
		{
			m_sparkleManager.RegisterUISparkleDelegate(SparkleName, OnSparkle);
			OnSparkle(m_sparkleManager.SparkleTest(SparkleName), 0);
		}
	}

	void OnDestroy()
	{
		if (m_sparkleManager != null)
		{
			m_sparkleManager.DeregisterUISparkleDelegate(SparkleName, OnSparkle);
		}
	}

	/// <summary>
	/// Showing turns on the effect at index; hiding turns them all off.
	/// </summary>
	private void OnSparkle(bool show, int index)
	{
		for (int i = 0; i < sparkles.Length; ++i)
		{
			if (sparkles[i] != null)
			{
				sparkles[i].SetActive(show && i == index);
			}
		}
	}
}
