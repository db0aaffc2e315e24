using UnityEngine;

/// <summary>
/// Forwards a click on this object to the screen controller, naming the clicked object.
/// </summary>
public class GenericButtonCallback : MonoBehaviour
{
	public GameObject m_sceneController;
	public string m_functionName = "ItemSelected";

	void OnClick()
	{
		if (m_sceneController != null)
		{
			m_sceneController.SendMessage(m_functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
