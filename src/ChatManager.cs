using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The company chat window: Refresh asks the server for the company's messages and shows the
/// latest of them, one "name: message" line each, oldest first.
/// </summary>
public class ChatManager : MonoBehaviour
{
	public UILabel chatLabel;
	public int maxMessages = 50;

	public void Refresh()
	{
		if (!string.IsNullOrEmpty(IPlayerData.guildGuid) && CarnageOnlineManager.FRSInstance.ServerConnected())
		{
			CarnageOnlineManager.FRSInstance.GetMessages(IPlayerData.guildGuid, GetMessagesCallback);
		}
	}

	private void GetMessagesCallback(object response, int error)
	{
		Dictionary<string, object> data = response as Dictionary<string, object>;
		if (error != WWWCallHelper.ERR_NONE || data == null || !data.ContainsKey("messages") || chatLabel == null)
		{
			return;
		}

		object[] messages = data["messages"] as object[];
		if (messages == null)
		{
			return;
		}

		StringBuilder text = new StringBuilder();
		for (int i = Mathf.Max(0, messages.Length - maxMessages); i < messages.Length; ++i)
		{
			Dictionary<string, object> message = messages[i] as Dictionary<string, object>;
			if (message != null)
			{
				text.AppendLine(message["PlayerName"] + ": " + message["Message"]);
			}
		}
		chatLabel.text = text.ToString();
	}
}
