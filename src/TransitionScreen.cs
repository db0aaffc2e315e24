using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// The loading panel of the transition wipe. SetLoadingScreenDetails stores what the next
/// loading screen shows (keys NewImageName, ChallengeName, LocNameId, LocHintId); the panel fills
/// its labels from them each time it is shown.
/// </summary>
public class TransitionScreen : MonoBehaviour
{
	public const string LOADING_IMAGE_PATH = "Textures/Loading/";

	public UITexture m_image;
	public UILabel m_nameLabel;
	public UILabel m_hintLabel;
	public UILabel m_challengeLabel;

	private static Dictionary<string, string> s_details = new Dictionary<string, string>();

	public static void SetLoadingScreenDetails(Dictionary<string, string> details)
	{
		s_details = new Dictionary<string, string>(details);
	}

	void OnEnable()
	{
		string value;
		if (s_details.TryGetValue("NewImageName", out value) && !string.IsNullOrEmpty(value))
		{
			m_image.mainTexture = AssetManager.Instance.GetAsset(value, LOADING_IMAGE_PATH) as Texture;
		}
		m_nameLabel.text = s_details.TryGetValue("LocNameId", out value) ? LocManager.Instance.GetLocString(value) : string.Empty;
		m_hintLabel.text = s_details.TryGetValue("LocHintId", out value) ? LocManager.Instance.GetLocString(value) : string.Empty;
		m_challengeLabel.text = s_details.TryGetValue("ChallengeName", out value) ? value : string.Empty;
	}
}
