using System;
using System.Collections.Generic;

/// <summary>
/// An online user with the game's own record: level, campaign progress, challenge wins and losses,
/// and the companies (guilds) the user belongs to, read from the game server's user rows.
/// </summary>
public class CarnageOnlineUser : OnlineUser
{
	/// <summary>
	/// Values of privacySetting: CONFIRM asks the player to confirm a private social profile once.
	/// </summary>
	public static class PRIVACYSETTING
	{
		public const int PUBLIC = 0;
		public const int CONFIRM = 1;
	}

	public int Level { get; set; }
	public int Wins { get; set; }
	public int Losses { get; set; }

	// Company status (-1 recruit, 0 member, 1 sergeant, 2 captain) by company GUID, and the
	// company GUID by the chapter (character) it was joined with.
	public Dictionary<string, int> GuildStatusByGUID = new Dictionary<string, int>();
	public Dictionary<string, string> GuildByChapterName = new Dictionary<string, string>();

	public static new OnlineUser Factory()
	{
		return new CarnageOnlineUser();
	}

	/// <summary>
	/// Fills the user from one server user row; the name and picture are kept when the row has
	/// none, so a social network's values survive.
	/// </summary>
	public void ReadServerData(Dictionary<string, object> row)
	{
		socialID = Convert.ToString(row["SocialID"]);
		string name = row.ContainsKey("PlayerName") ? Convert.ToString(row["PlayerName"]) : null;
		if (!string.IsNullOrEmpty(name))
		{
			username = name;
		}
		string picture = row.ContainsKey("PictureURL") ? Convert.ToString(row["PictureURL"]) : null;
		if (!string.IsNullOrEmpty(picture))
		{
			PictureURL = picture;
		}
		Level = Convert.ToInt32(row["Level"]);
		CampaignLevel = Convert.ToInt32(row["CampaignLevel"]);
		Wins = Convert.ToInt32(row["Wins"]);
		Losses = Convert.ToInt32(row["Losses"]);
	}
}
