/*
 * Keeps client-side guild state and fetches it from the online service. RefreshGuilds,
 * RefreshMembers and RefreshChallenge only raise request flags. While the server is connected,
 * Update turns each flag into a single outstanding call and sets a waiting flag that blocks
 * repeats until its callback clears it. The callbacks parse the response dictionaries into the
 * public arrays, the player's guild fields on IPlayerData and the daily and weekly scores. They
 * then set needToUpdateMemberScreenContext, needToUpdateGuildScreenContext or updateBulletinFlag.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildManager : Singleton<GuildManager>
{
	[HideInInspector]
	public float m_refreshRate 			= 60.0f;
	
	private bool m_requestingMembers 	= false;
	private bool m_waitingForMembers 	= false;
	private float m_refreshTimer		= 0.0f;
	
	private float m_refreshChallengeTimer = 0.0f;
	private bool m_requestingChallenge 	= false;
	
	[HideInInspector]
	public string m_currentSelectedGUID = string.Empty;
	
	private bool m_waitingForDaily 		= false;
	private bool m_waitingForWeekly 	= false;
	
	[HideInInspector]
	public int currentSelectedGuildMemberCount;
	[HideInInspector] 
	public int currentSelectedGuildRecruitmentStatus;
	/// <summary>
	/// IsGuildMember reads this with the selected guild's GUID as the key; a missing key or a
	/// negative value counts as not being a member.
	/// </summary>
	public Dictionary<string,int> m_playerGuildStatusByGuid = new Dictionary<string,int>();
	
	public Dictionary<string,string> m_guildNamesByGuid = new Dictionary<string,string>();
		
	private bool m_requestingGuilds 	= false;
	private bool m_waitingForGuilds 	= false;
	
	[HideInInspector]
	public int numOfNewRecruit = 0;
	
	[HideInInspector]
	public Dictionary<string,object>[] members;
	
	[HideInInspector]
	public Dictionary<string,OnlineUser> friends;
	
	[HideInInspector]
	public Dictionary<string,object>[] playerGuildArray;
	
	[HideInInspector]
	public Dictionary<string,object>[] guildArray;
	
	[HideInInspector]
	public bool needToUpdateMemberScreenContext = false;
	
	[HideInInspector]
	public bool needToUpdateGuildScreenContext = false;
	
	[HideInInspector]
	public Dictionary<string, int> playerStatusDictionary = new Dictionary<string, int>();
	
	[HideInInspector]
	public int popupIndex = -1; //0 - Approved, 1 - Denied, 2 - Removed, 3 -Left, 4- Disbanded by captain, 5- Disbanded by Sergent, 6-Kicked from session, 7- Join challenge
	
	[HideInInspector]
	public string numberOfGuilds = "1";
	
	[HideInInspector]
	public bool disbandCommandMade = false;
	
	[HideInInspector]
	public int myDailyContribution = 0;
	
	[HideInInspector]
	public int myDailyCompanyScore = 0;
	
	[HideInInspector]
	public int dailyPlace = 1;
	
	[HideInInspector]
	public int dailyLeaderScore = 0;
	
	[HideInInspector]
	public int myWeeklyContribution = 0;
	
	[HideInInspector]
	public int myWeeklyCompanyScore = 0;
	
	[HideInInspector]
	public int weeklyPlace = 1;
	
	[HideInInspector]
	public int weeklyLeaderScore = 0;
	
	[HideInInspector]
	public bool updateBulletinFlag = false;
	
	/// <summary>
	/// Holds the stats of every guild in the last challenge response except the player's own,
	/// compared against the player's total to work out place.
	/// </summary>
	List<int> listOfDailyStats = new List<int>();
	List<int> listOfWeeklyStats = new List<int>();

	public void Initialize()
	{
	}
	
	/// <summary>
	/// Reports membership of the currently selected guild. guildStatus stays -1 when the GUID has
	/// no entry; otherwise it receives the stored status, even when that status is negative and the
	/// result is false.
	/// </summary>
	public bool IsGuildMember( out int guildStatus )
	{
		guildStatus = -1;
		if ( m_playerGuildStatusByGuid.ContainsKey( m_currentSelectedGUID ) )
		{
			guildStatus = m_playerGuildStatusByGuid[ m_currentSelectedGUID ];
			return guildStatus >= 0;
		}
		
		return false;
	}
	
	public void RefreshMembers()
	{
		// Only queues the request; Update sends it on a later frame once connected and once no
		// member request is outstanding.
		m_requestingMembers = true;
	}
	
	public void RefreshGuilds()
	{
		m_requestingGuilds = true;
	}
	
	public void RefreshChallenge() 
	{
		m_requestingChallenge = true;
	}

	// Update is called once per frame
	public void Update () 
	{
		// Online only: the requests flagged by the Refresh methods are sent, one of each kind at a
		// time; the callbacks clear the waiting flags.
		if (!Singleton<OnlineManager>.Instance.ServerConnected())
			return;
		
		if (m_requestingGuilds && !m_waitingForGuilds)
		{
			m_requestingGuilds = false;
			m_waitingForGuilds = true;
			CarnageOnlineManager.FRSInstance._GetGuilds(UpdateGuildsCallback);
		}
		// Member requests also wait until a guild is selected. The flag stays set meanwhile, so
		// selecting a guild later still sends the request.
		if (m_requestingMembers && !m_waitingForMembers && !string.IsNullOrEmpty(m_currentSelectedGUID))
		{
			m_requestingMembers = false;
			m_waitingForMembers = true;
			CarnageOnlineManager.FRSInstance._GetGuildMembers(m_currentSelectedGUID, UpdateMembersCallback);
		}
		// Both challenge calls go out together, and neither is sent again until both callbacks
		// have cleared their waiting flags; the player's own guild GUID must already be known.
		if (m_requestingChallenge && !m_waitingForDaily && !m_waitingForWeekly && !string.IsNullOrEmpty(IPlayerData.guildGuid))
		{
			m_requestingChallenge = false;
			m_waitingForDaily = true;
			m_waitingForWeekly = true;
			int totalDays = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.totalDays;
			CarnageOnlineManager.FRSInstance._GetDailyChallengePlace(IPlayerData.guildGuid, totalDays, UpdateDailyChallengeCallback);
			// The week index is the day count divided by seven with integer division; for example,
			// day 15 gives week 2.
			CarnageOnlineManager.FRSInstance._GetWeeklyChallengePlace(IPlayerData.guildGuid, totalDays / 7, UpdateWeeklyChallengeCallback);
		}
	}
	
	private void UpdateMembersCallback( object r, int error )
	{
		// Cleared before the error check, so a failed call does not block later refreshes.
		m_waitingForMembers = false;
		if (error != 0)
			return;
		
		Dictionary<string, object> root = (Dictionary<string, object>)r;
		
		// Statuses and the recruit count are rebuilt from scratch on each successful response.
		playerStatusDictionary.Clear();

		numOfNewRecruit = 0;
		
		if (root.ContainsKey("memberstatus"))
		{
			Dictionary<string, object>[] memberStatuses = root["memberstatus"] as Dictionary<string, object>[];
			
			if ( memberStatuses != null )
			{
				List<Dictionary<string, object>> memberStatusesList = new List<Dictionary<string, object>>(memberStatuses);
				foreach ( Dictionary<string, object> statusRow in memberStatusesList )
				{
					string socialID = System.Convert.ToString(statusRow["SocialID"]);
					int status = System.Convert.ToInt32(statusRow["Status"]);
					// Add requires each SocialID to appear only once in a response; a repeated ID
					// throws.
					playerStatusDictionary.Add( socialID, status );
					
					if( status < 0 ) //denied new recruit
					{
						numOfNewRecruit++;
					}
				}
			}
		}
		
		// Read without a ContainsKey check, so the response must carry a members entry; a value of
		// another type yields null and leaves friends unchanged.
		members = root["members"] as Dictionary<string, object>[];
		
		if ( members != null )
			friends = OnlineManager.Instance.Friends;
		
		needToUpdateMemberScreenContext = true;
	}
	
	private void UpdateGuildsCallback( object r, int error  )
	{
		m_waitingForGuilds = false;
		if (error != 0)
			return;
		
		Dictionary<string, object> root = (Dictionary<string, object>)r;
		
		// Both keys must be present. A null playerguilds entry takes the no-guild branch below.
		playerGuildArray = root["playerguilds"] as Dictionary<string, object>[];
		guildArray = root["guilds"] as Dictionary<string, object>[];
		
		if ( playerGuildArray != null ) //not NULL means that the player is in a guild
		{
			// Only the first player guild row is read; its Status drives the membership fields and
			// the popup choice below.
			int status = System.Convert.ToInt32(playerGuildArray[0]["Status"]);

			if( status >= 0 ) 
			{
				foreach( Dictionary<string, object> aGuildItem in guildArray)
				{
					string guildGUID = System.Convert.ToString(aGuildItem["GUID"]);
					string playerGuildGUID = System.Convert.ToString(playerGuildArray[0]["GUID"]);
					if( string.Compare(guildGUID,playerGuildGUID) == 0 )
					{
						//found player guild in guild array
						IPlayerData.guildLevel = System.Convert.ToInt32(aGuildItem["Level"]);
						IPlayerData.guildGuid = guildGUID;
						// Turns the escapes %27 and %60 into an apostrophe and %25 into a percent
						// sign.
						IPlayerData.guildName = System.Convert.ToString(aGuildItem["Name"]).Replace("%27","'").Replace("%60","'").Replace("%25","%");
						// Emblem holds two comma-separated integers, symbol then region; for
						// example, "3,5" gives symbol 3 and region 5.
						string[] emblemAndRegion = System.Convert.ToString(aGuildItem["Emblem"]).Split(',');
						IPlayerData.guildSymbolID = System.Convert.ToInt32(emblemAndRegion[0]);
						IPlayerData.guildRegionID = System.Convert.ToInt32(emblemAndRegion[1]);
					}
				}
			}
			
			// A status of 2 arriving while the stored status is still -2 (no guild) sets popup 7
			// and requests the challenge standings straight away.
			if( status == 2 && IPlayerData.guildStatus == -2)
			{
				popupIndex = 7;
				IPlayerData.guildStatus = status;
				Singleton<GuildManager>.Instance.RefreshChallenge();
			}
			else if( status > IPlayerData.guildStatus )
			{
				// A rise in status picks the matching popup; for example, stored 0 and received 1
				// gives popupIndex 1. A value outside 0 to 2 leaves popupIndex unchanged but the
				// status is still stored.
				switch( status )
				{
				case 0:
					//am member
					popupIndex = 0;
					break;
				case 1:
					// am sergent
					popupIndex = 1;
					break;
				case 2:
					//am captain
					popupIndex = 2;
					break;
				}
				
				IPlayerData.guildStatus = status;
			}
			else if ( status < IPlayerData.guildStatus )
			{
				// A drop to 0 selects popup 3 and a drop to 1 selects popup 1; any other drop only
				// stores the new status.
				switch( status )
				{
				case 0:
					popupIndex = 3;
					break;
				case 1:
					popupIndex = 1;
					break;
				}
				
				IPlayerData.guildStatus = status;
			}
		}
		else
		{
			// If no player guild row arrives while a guild status is still stored, membership has
			// ended. The popup follows the old status, and the GUID, status and level reset to the
			// -2 no-guild state.
			if( IPlayerData.guildStatus != -2 )
			{
				switch(IPlayerData.guildStatus)
				{
				case -1:
					popupIndex = 4;
					break;
				case 2:
					popupIndex = 5;
					break;
				default :
					popupIndex = 6;
					break;
				}
			
				IPlayerData.guildGuid = string.Empty;
				IPlayerData.guildStatus = -2; 
				IPlayerData.guildLevel = 0;
			}
		}
		
		if (guildArray != null )
		{
			friends = OnlineManager.Instance.Friends;
		}
		
		needToUpdateGuildScreenContext = true;
	}

	private void UpdateDailyChallengeCallback( object r, int error )
	{
		m_waitingForDaily = false;
		if (error != 0)
		{
			return;
		}
		
		Dictionary<string, object> root = (Dictionary<string, object>)r;
		
		Dictionary<string, object>[] guildsArry = root["guilds"] as Dictionary<string, object>[];
		Dictionary<string, object>[] guildStatsArry = root["guildStats"] as Dictionary<string, object>[];
		
		// The guilds entry is required here, since its length is read without a null check and
		// becomes the displayed guild count as a string.
		numberOfGuilds = System.Convert.ToString(guildsArry.Length);
		
		// Reset first, so a response without the player's guild leaves the company score at 0.
		myDailyCompanyScore = 0;
		listOfDailyStats.Clear();
		
		if( guildStatsArry != null)
		{
			foreach( Dictionary<string, object> aGuildStatItem in guildStatsArry)
			{
				
				string guidRow = System.Convert.ToString(aGuildStatItem[ "GUID" ]);
				int Stats = System.Convert.ToInt32(aGuildStatItem["Stats"]);
				if( guidRow == IPlayerData.guildGuid ) //found player guild in guild ranking array
				{
					myDailyCompanyScore = Stats;
				}
				else
				{
					//other guild stats store in a list and then compare the dailyCompanyScore with other guilds
					listOfDailyStats.Add(Stats);
				}
			}
		}
		
		CalculateDailyPlaceAndLeaderScore();
	}
	
	
	private void UpdateWeeklyChallengeCallback( object r, int error )
	{
		m_waitingForWeekly = false;
		if (error != 0)
			return;
		
		Dictionary<string, object> root = (Dictionary<string, object>)r;
		Dictionary<string, object>[]  guildStatsArry = root["guildStats"] as Dictionary<string, object>[];
		
		myWeeklyCompanyScore = 0;
		listOfWeeklyStats.Clear();
		
		if( guildStatsArry != null )
		{
			foreach( Dictionary<string, object> aGuildItem in guildStatsArry)
			{
				string guidRow = System.Convert.ToString(aGuildItem[ "GUID" ]);
				int Stats = System.Convert.ToInt32(aGuildItem["Stats"]);
				
				if( guidRow == IPlayerData.guildGuid ) //found player guild in guild ranking array
				{
					myWeeklyCompanyScore = Stats;
				}
				else
				{
					//other guild stats store in a list and then compare the weeklyCompanyScore with other guilds
					listOfWeeklyStats.Add(Stats);
					
				}
			}
		}
		
		CalculateWeeklyPlaceAndLeaderScore();
	}
	
	public void CalculateDailyPlaceAndLeaderScore()
	{
		// Place counts only guilds with strictly more points, so ties share a place. For example,
		// a contribution of 10 and a company score of 40 give a total of 50; other stats of 60, 50
		// and 80 then give place 3 and a leader score of 80.
		int myOwnDailyPoint = myDailyContribution + myDailyCompanyScore;
		dailyLeaderScore = myOwnDailyPoint;
		dailyPlace = 1;
		for( int i = 0; i < listOfDailyStats.Count; i++ )
		{
			if( listOfDailyStats[i] > myOwnDailyPoint )
			{
				dailyPlace = dailyPlace+1;
				if( listOfDailyStats[i] > dailyLeaderScore )
					dailyLeaderScore = listOfDailyStats[i];
			}
		}
		
		updateBulletinFlag = true;
	}
	
	public void CalculateWeeklyPlaceAndLeaderScore()
	{
		// Same ranking as the daily calculation, using the weekly contribution, company score and
		// list.
		int myOwnWeeklyPoint = myWeeklyContribution + myWeeklyCompanyScore;
		weeklyLeaderScore = myOwnWeeklyPoint;
		weeklyPlace = 1;
		for( int i = 0; i < listOfWeeklyStats.Count; i++ )
		{
			if( listOfWeeklyStats[i] > myOwnWeeklyPoint )
			{
				weeklyPlace = weeklyPlace+1;
				if( listOfWeeklyStats[i] > weeklyLeaderScore )
					weeklyLeaderScore = listOfWeeklyStats[i];
			}
		}
		
		updateBulletinFlag = true;
	}
	
	
	/// <summary>
	/// Completion handler: on success with a non-null response it queues both a guild list and a
	/// member list refresh, which Update sends on later frames.
	/// </summary>
	public void Callback( object r, int error ) 
	{
		if( error != 0 || r == null)
			return;
		
		RefreshGuilds();
		RefreshMembers();
	}
}
