using UnityEngine;

/// <summary>
/// Lights the highlight objects while a touch that began on this object's EasyTouch collider stays
/// on it.
/// </summary>
public class ActionButtonPressHighlight : MonoBehaviour
{
	public GameObject[] HighlightObjects;
	private bool m_highlightOn = false;
	private int m_touchID;
	
	// Use this for initialization
	void Start()
	{
		SetHighlightState(false);
	}

	private void SetHighlightState(bool highlight)
	{
		for (int i = 0; i < HighlightObjects.Length; ++i)
		{
			HighlightObjects[i].SetActive(highlight);
		}

		m_highlightOn = highlight;
	}

	// Update is called once per frame
	void Update()
	{

		if (!m_highlightOn)
		{
			if (EasyTouch.instance != null && EasyTouch.instance.easyTouchCamera != null && Input.touches.Length > 0)
			{
				for (int i = 0; i < Input.touchCount; ++i)
				{
					Touch t = Input.GetTouch(i);
					
					if (t.phase == TouchPhase.Began)
					{
						//Kept getting the warning "assert failed: Invalid camera!" when the database button was being pressed so added this check
						//	in to see if that fixes the problem
						Ray ray = EasyTouch.instance.easyTouchCamera.ScreenPointToRay(t.position);

						// The touch is tested in 2D at the ray origin, against the EasyTouch layer
						// only.
						Collider2D collider = Physics2D.OverlapPoint(ray.origin, 1 << LayerMask.NameToLayer("EasyTouch"));

						if (collider != null && collider.gameObject == gameObject)
						{
							SetHighlightState(true);
							// Stores the touch's index rather than its fingerId, so another finger
							// lifting can shift indices and make a different touch get tracked.
							m_touchID = i;
							break;
						}
					}
				}
			}
		}
		else
		{
			// If the stored index no longer exists, the touch is treated as ended.
			if (m_touchID < Input.touchCount)
			{
				Touch t = Input.GetTouch(m_touchID);

				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					SetHighlightState(false);
				}
				else if (t.phase == TouchPhase.Moved)
				{
					if (EasyTouch.instance != null && EasyTouch.instance.easyTouchCamera != null)
					{
						//Kept getting the warning "assert failed: Invalid camera!" when the database button was being pressed so added this check
						//	in to see if that fixes the problem
						Ray ray = EasyTouch.instance.easyTouchCamera.ScreenPointToRay(t.position);

						Collider2D collider = Physics2D.OverlapPoint(ray.origin, 1 << LayerMask.NameToLayer("EasyTouch"));

						if (collider == null || collider.gameObject != gameObject)
						{
							SetHighlightState(false);
						}
					}
				}
			}
			else
			{
				SetHighlightState(false);
			}
		}
	}
}
