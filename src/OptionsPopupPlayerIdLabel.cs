/*
 * Shows the player's social ID, or "0" when there is no online manager or no social network
 * connection.
 */
using UnityEngine;

public class OptionsPopupPlayerIdLabel : MonoBehaviour
{
	public UILabel m_playerIdValue;
	
	void Start()
	{
		m_playerIdValue.text = "0";
		
		if (Singleton<OnlineManager>.Instance != null && Singleton<OnlineManager>.Instance.SocialNetworkConnected())
		{
			m_playerIdValue.text = Singleton<OnlineManager>.Instance.mFacebookSocialID;
			
			// Each later source is used only when the previous one gave null or empty text.
			if (string.IsNullOrEmpty(m_playerIdValue.text))
			{
				m_playerIdValue.text = Singleton<OnlineManager>.Instance.GetSocialNetworkID();
			}
			
			if (string.IsNullOrEmpty(m_playerIdValue.text))
			{
				m_playerIdValue.text = Singleton<OnlineManager>.Instance.User.socialID;
			}
		}
	}
}
