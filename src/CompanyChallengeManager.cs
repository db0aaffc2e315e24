/*
 * Loads daily, weekly and fireteam challenge definitions from an XML file and picks the current
 * daily and weekly challenge from the days and weeks elapsed since 1970-01-01 UTC. SetLastLogin
 * stores the server time and builds both shuffled lists; while online, Update then catches up the
 * saved challenge codes and requests guild rankings. UpdateChallengeStats rebuilds the lists from
 * the clock, scores a finished level as kills or damage for each challenge, gives the score to
 * GuildManager and sends it to the server under the guild id. Initialize loads the definitions
 * that every list is built from.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using TalviNia;
using Rules;
using static SocialWrapper;

[System.Serializable()]
public class CompanyChallengeManager : Singleton<CompanyChallengeManager> 
{

    /// <summary>
    /// Root of the challenges file; each XmlElement list reads repeated elements placed directly
    /// under the root with no wrapper element, for example several sibling dailyChallenge elements.
    /// </summary>
    [XmlRoot("challenges")]
    public class challenges
    {
        /// <summary>
        /// A public field with no attribute is read as a version child element; it keeps "1.0" when
        /// absent and is joined to challenge names as "name|version" in server updates.
        /// </summary>
        public string           version = "1.0";

        [XmlElement("weaponArchetype")]
            public List<string>  weaponArchetypes
            = new List<string>();

		[XmlElement("dailyChallenge")]
		public List<CompanyChallenge>	dailyChallenges
			= new List<CompanyChallenge>();

		[XmlElement("weeklyChallenge")]
		public List<CompanyChallenge>	weeklyChallenges
			= new List<CompanyChallenge>();

		[XmlElement("fireTeamChallenge")]
		public List<FireteamChallenge>	fireTeamChallenges
			= new List<FireteamChallenge>();
	}
	
	/// <summary>
	/// Holds an id read from an attribute, as in a weapon element with id="RANGED"; an element
	/// without an id keeps "any", which the scoring treats as no restriction on weapon or target.
	/// </summary>
	public class TypeId
	{
		[XmlAttribute]
		public string           id = ANY_TYPE;
	};

	/// <summary>
	/// One daily or weekly challenge; name comes from an attribute and must be unique across both
	/// lists, because LoadCompanyChallengeDefinitions puts every name into one dictionary. type
	/// picks kill or damage counting, weapon limits the weapon and target the creature type.
	/// </summary>
	public class CompanyChallenge
	{
		[XmlAttribute]
		public string			name = "default";

		public TypeId			type = new TypeId();
		public TypeId			weapon = new TypeId();
		public TypeId			target = new TypeId();

		public string			description = "none";

		public TalviNia.LocString	locTitle;
		public TalviNia.LocString	locDescription;
	}

	/// <summary>
	/// Same shape as CompanyChallenge but a separate type: fireteam entries are not added to
	/// m_ChallengesByName and are reached through FindFireteamChallenge or the randomized fireteam
	/// list.
	/// </summary>
	public class FireteamChallenge
	{
		[XmlAttribute]
		public string			name = "default";

		public TypeId			type = new TypeId();
		public TypeId			weapon = new TypeId();
		public TypeId			target = new TypeId();

		public string			description = "none";

		public TalviNia.LocString	locTitle;
		public TalviNia.LocString	locDescription;
	}
 	// Member Variables

    const string ANY_TYPE       = "any";
    /// <summary>
    /// Weapon ids are matched case-sensitively by the switch in GetChallengeResult, while type ids
    /// are upper-cased first, so "damageCount" also selects damage counting.
    /// </summary>
    const string RANGED			= "RANGED";
    const string MELEE			= "MELEE";
    const string KILL_COUNT     = "KILLCOUNT";
    const string DAMAGE_COUNT   = "DAMAGECOUNT";
	
  	/// <summary>
  	/// Stays null until definitions load, and also when reading the file throws; the daily and
  	/// weekly getters then return null and the fireteam list comes back empty.
  	/// </summary>
  	private challenges		m_CompanyChallengeList = null;
    private string          m_Filename             = "challenges.xml";

    bool                    m_DailyChallengeClaimed     = false;
    bool                    m_DailyChallengeCompleted   = false;
	bool                    m_WeeklyChallengeClaimed    = false;
    bool                    m_WeeklyChallengeCompleted  = false;

    /// <summary>
    /// Set by SetLastLogin and cleared by Update whenever the online state is not ONLINE; Update
    /// only runs the catch-up and ranking requests while it is true.
    /// </summary>
    public  bool            m_lastServerUpdated         = false;
	/// <summary>
	/// Epoch for every day and week count: UtcNow minus this gives the time elapsed since
	/// 1970-01-01 00:00.
	/// </summary>
	System.DateTime			m_TimeStartUtc				= new System.DateTime(1970, 1, 1, 0, 0, 0);
    /// <summary>
    /// Server time passed to SetLastLogin; UpdateCurrentChallenges skips catch-up while the local
    /// day count is below the day count of this value.
    /// </summary>
    System.DateTime			m_LastServerUpdateUtc		= new System.DateTime(1970, 1, 1, 0, 0, 0);
    int						m_TotalDays				= 0;
    int                     m_TotalWeeks           = 0;

    List<CompanyChallenge>  m_DailyChallengesRandomized = new List<CompanyChallenge>();
    /// <summary>
    /// -1 until BuildShuffledDailyChallenges runs with at least one daily challenge; afterwards it
    /// stays below the list count because it is taken modulo that count.
    /// </summary>
    int						m_DailyChallengeIndex = -1;
    List<CompanyChallenge>  m_WeeklyChallengesRandomized = new List<CompanyChallenge>();
    int						m_WeeklyChallengeIndex = -1;
    /// <summary>
    /// Daily and weekly challenges by name; fireteam challenges are not included.
    /// </summary>
    public Dictionary<string, CompanyChallenge> m_ChallengesByName = new Dictionary<string, CompanyChallenge>();

    bool                    m_Online        = false;
    /// <summary>
    /// Cleared by the update callbacks when the server reports an error or returns nothing.
    /// </summary>
    public bool             m_CheckingChallenge = false;
	
    /// <summary>
    /// Static so UpdateChallenges can request new rankings without an instance; it starts true so
    /// the first eligible Update fetches rankings, and Update clears it after sending both
    /// requests.
    /// </summary>
    static bool             m_UpdateChallengeRanking = true;

    // Member Functions 
 	
    public CompanyChallengeManager() 
    { 
    }
    public void Initialize()
    {
        LoadCompanyChallengeDefinitions();
    }

    /// <summary>
    /// Returns a new list holding every fireteam challenge in a fresh order, or an empty list when
    /// none are loaded. The seed is the tick count cast to int, which keeps only its low 32 bits,
    /// so successive calls get different seeds, unlike the day-seeded daily and weekly lists.
    /// </summary>
    public List<FireteamChallenge> GetRandomizedFireteamMissionList()
    {
        List<FireteamChallenge> randomChallengeList = new List<FireteamChallenge>();

        // randomize the entries in the list here
        if (m_CompanyChallengeList != null && m_CompanyChallengeList.fireTeamChallenges.Count > 0)
        {
            MyRandom    random  = new MyRandom((int) DateTime.UtcNow.Ticks);
            int[]       table   = BuildShuffledIndexList(m_CompanyChallengeList.fireTeamChallenges.Count, random);
            for (int i = 0; i < m_CompanyChallengeList.fireTeamChallenges.Count; ++i)
            {
                randomChallengeList.Add(m_CompanyChallengeList.fireTeamChallenges[table[i]]);
            }
        }
        return randomChallengeList;
    }

    /// <summary>
    /// Returns the indices 0 to count-1 rearranged by count random pair swaps; a count of zero
    /// gives an empty array.
    /// </summary>
    private int[] BuildShuffledIndexList(int count, MyRandom random)
    {
        int[] shuffleTable = new int[count];
        for (int i = 0; i < count; ++i)
        {
            shuffleTable[i] = i;
        }
        for (int i = 0; i < count; ++i) 
        {
            int a = random.Range(0, count);
            int b = random.Range(0, count);
            // The XOR swap needs two distinct slots: with a equal to b the first XOR would zero
            // that entry and lose its index.
            if (a!=b)
            {
                // swap a with b.
                shuffleTable[a] ^= shuffleTable[b];
                shuffleTable[b] ^= shuffleTable[a];
                shuffleTable[a] ^= shuffleTable[b];
            }
        }
        return shuffleTable;
    }

    /// <summary>
    /// Clears the target list before refilling it, so repeated calls replace its contents instead
    /// of appending, and every entry of challenges appears exactly once.
    /// </summary>
    private void BuildShuffledChallenges(List<CompanyChallenge> randomizedChallenges, int seed, List<CompanyChallenge> challenges)
    {
        MyRandom    random = new MyRandom(seed);
        int[]       table  = BuildShuffledIndexList(challenges.Count, random);
        randomizedChallenges.Clear();
        for (int i = 0; i < challenges.Count; ++i)
        {
            randomizedChallenges.Add(challenges[table[i]]);
        }
    }

    /// <summary>
    /// Example with 10 daily challenges and totalDays 19723: index 3, seed 19720. Days 19720 to
    /// 19729 all use seed 19720 while the index steps from 0 to 9 through the list built from it.
    /// With no daily challenges, index and list keep their previous values.
    /// </summary>
    private void BuildShuffledDailyChallenges(int totalDays)
    {
        if (m_CompanyChallengeList != null && m_CompanyChallengeList.dailyChallenges.Count > 0)
        {
            // the offset is determined by the total days, modded by the total number of challenges.
            m_DailyChallengeIndex       = totalDays % m_CompanyChallengeList.dailyChallenges.Count;

            // the random seed is the total days rounded down to a multiple of the total number of challenges.
            int seed = totalDays - m_DailyChallengeIndex;

            BuildShuffledChallenges(m_DailyChallengesRandomized, seed, m_CompanyChallengeList.dailyChallenges);
        } 
    }

    /// <summary>
    /// Same scheme per week: with 4 weekly challenges and totalWeeks 2817, the index is 1 and the
    /// seed 2816.
    /// </summary>
    private void BuildShuffledWeeklyChallenges(int totalWeeks)
    {
        if (m_CompanyChallengeList != null && m_CompanyChallengeList.weeklyChallenges.Count > 0)
        {
            // the offset is determined by the total weeks, modded by the total number of challenges.
            m_WeeklyChallengeIndex      = totalWeeks % m_CompanyChallengeList.weeklyChallenges.Count;

            // the random seed is the total weeks rounded down to a multiple of the total number of challenges.
            int seed = totalWeeks - m_WeeklyChallengeIndex;

            BuildShuffledChallenges(m_WeeklyChallengesRandomized, seed, m_CompanyChallengeList.weeklyChallenges);
        } 
    }

    /// <summary>
    /// Stores the server time, which enables the work in Update, then builds both lists from the
    /// local clock rather than from dt. Example: 19723.6 elapsed days round to 19724, and 19724 / 7
    /// gives week 2817.
    /// </summary>
    public void SetLastLogin(DateTime dt)
    {
        m_LastServerUpdateUtc   = dt;
        m_lastServerUpdated     = true;
		
        TimeSpan    deltaTime  = CurrentTimeSpan();
        // Convert.ToInt32 rounds to the nearest whole day (halves to even), so the count steps up
        // around 12:00 UTC rather than at midnight; UpdateChallengeStats and
        // UpdateCurrentChallenges count days the same way.
        int         totalDays  = System.Convert.ToInt32(deltaTime.TotalDays);
        int         totalWeeks = (int)(totalDays / 7);

        BuildShuffledDailyChallenges(totalDays);
        BuildShuffledWeeklyChallenges(totalWeeks);
    }

    void ResetDailyChallenge()
    {
        m_DailyChallengeClaimed   = false;
        m_DailyChallengeCompleted = false;
    }

    void ResetWeeklyChallenge()
    {
        m_WeeklyChallengeClaimed   = false;
        m_WeeklyChallengeCompleted = false;
    }

    /// <summary>
    /// Reads Data/challenges.xml through Rules.XMLReader; an exception leaves
    /// m_CompanyChallengeList unchanged, and no lookup is built while it is null. Dictionary.Add
    /// throws on a name already present, such as one shared by a daily and a weekly challenge or
    /// two entries left at "default", and that throw happens outside the try.
    /// </summary>
    private void LoadCompanyChallengeDefinitions()
    {
        try
        {
            m_CompanyChallengeList = Rules.XMLReader.ReadXmlFile<challenges>("Data/" + m_Filename);
        }
        catch (Exception)
        {
        }

        // build the lookup
        if (m_CompanyChallengeList != null)
        {
            foreach (CompanyChallenge cc in m_CompanyChallengeList.dailyChallenges)
            {
                m_ChallengesByName.Add(cc.name, cc);
            }
            foreach (CompanyChallenge cc in m_CompanyChallengeList.weeklyChallenges)
            {
                m_ChallengesByName.Add(cc.name, cc);
            }
        }
    }

    /// <summary>
    /// Returns null until BuildShuffledDailyChallenges has filled the list; the index needs no
    /// bounds check because it was taken modulo the list count when the list was built.
    /// </summary>
    public CompanyChallenge GetDailyChallenge()
    {
        CompanyChallenge dailyChallenge   = null;

        if (m_DailyChallengeIndex >= 0 && m_DailyChallengesRandomized.Count > 0)
        {
            dailyChallenge = m_DailyChallengesRandomized[m_DailyChallengeIndex];
        }

        return dailyChallenge;
    }

    /// <summary>
    /// Same as GetDailyChallenge, for the weekly list.
    /// </summary>
    public CompanyChallenge GetWeeklyChallenge()
    {
        CompanyChallenge weeklyChallenge   = null;

        if (m_WeeklyChallengeIndex >= 0 && m_WeeklyChallengesRandomized.Count > 0)
        {
            weeklyChallenge = m_WeeklyChallengesRandomized[m_WeeklyChallengeIndex];
        }

        return weeklyChallenge;
    }

    /// <summary>
    /// Matches the name exactly and case-sensitively and returns null when no entry matches; it
    /// reads m_CompanyChallengeList directly, so the definitions must have loaded.
    /// </summary>
    public FireteamChallenge FindFireteamChallenge(string challengeName)
    {
        FireteamChallenge   fireteamChallenge = m_CompanyChallengeList.fireTeamChallenges.Find(ftc => { return ftc.name.Equals(challengeName); });
        return fireteamChallenge;
    }

	/// <summary>
	/// Grants all three amounts in one GiveCurrency call, then sends one analytics reward event for
	/// each currency whose amount is above zero; zero or negative amounts are still appended to
	/// awardedData but not reported.
	/// </summary>
	public void GiveReward(int totalCurrency, int totalPremiumCurrency, int totalPvPCurrency)
	{
		KeyValueData awardedData = new KeyValueData("mission", "reward");
		GameLogicFunctions.AppendCurrencyToKeyValueData(ref awardedData, totalCurrency);
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref awardedData, totalPremiumCurrency);
		GameLogicFunctions.AppendPvPCurrencyToKeyValueData(ref awardedData, totalPvPCurrency);
		GameLogicFunctions.GiveCurrency(awardedData, true);
		if (totalCurrency > 0)
		{
			CarnageAnalytics.Rewards(PelreTor.Localytics.Instance, "Company Challenge Reward", GameConst.CurrencyEnum.CURRENCY, totalCurrency);
        }
		if (totalPremiumCurrency > 0)
		{
			CarnageAnalytics.Rewards(PelreTor.Localytics.Instance, "Company Challenge Reward", GameConst.CurrencyEnum.PREMIUM_CURRENCY, totalPremiumCurrency);
		}
		if (totalPvPCurrency > 0)
		{
			CarnageAnalytics.Rewards(PelreTor.Localytics.Instance, "Company Challenge Reward", GameConst.CurrencyEnum.PVP_CURRENCY, totalPvPCurrency);
		}
	}

    TimeSpan CurrentTimeSpan()
    {
		TimeSpan deltaTime = System.DateTime.UtcNow - m_TimeStartUtc;
        return deltaTime;
    }

    /// <summary>
    /// Checks the tags in a fixed order and returns the first match, so tags holding both "Nob" and
    /// "Boyz" give "Nobz"; with none of the four it returns "Other".
    /// </summary>
    public static string GetVictimName(Rules.Tags tags)
    {
        string victimName   = "Other";
        
        if (tags.Contains("Nob"))
        {
            victimName      = "Nobz" ;
        } 
        else if (tags.Contains("Boyz"))
        {
            victimName      = "Boyz";
        }
        else if (tags.Contains("Gretchin"))
        {
            victimName      = "Gretchin";
        }
        else if (tags.Contains("Squig"))
        {
            victimName      = "Squigs";
        }
        
        return victimName;
    }

    /// <summary>
    /// With target "any" it returns the level's total kills and ignores byRangeWeapon; otherwise it
    /// reads the ranged or melee tracker and returns 0 for a creature type that has no entry.
    /// </summary>
    public int GetKillsByCreatureType(SessionData.LevelResultsData levelResultsData, string creatureType, bool byRangeWeapon)
    {
        int                                     kills = 0;

        if(creatureType == ANY_TYPE)
        {
            kills = levelResultsData.levelKills;
        }
        else
        {
            SessionData.LevelResultsData.StatTracker stats = levelResultsData.m_meleeStats;
            if(byRangeWeapon)
            {
                stats = levelResultsData.m_rangedStats;
            }

            if(stats.killsByCreatureType.ContainsKey(creatureType))
            {
                kills = stats.killsByCreatureType[creatureType];
            }
        }

        return kills;
    }
    
    /// <summary>
    /// Same lookup as GetKillsByCreatureType over damage figures; with target "any" the level's
    /// total damage is cast to int and returned.
    /// </summary>
    public int GetDamageByCreatureType(SessionData.LevelResultsData levelResultsData, string creatureType, bool byRangeWeapon)
    {
        int                                     damage = 0;

        if(creatureType == ANY_TYPE)
        {
            damage = (int)levelResultsData.levelDamageDone;
        }
        else
        {
            SessionData.LevelResultsData.StatTracker stats = levelResultsData.m_meleeStats;
            if(byRangeWeapon)
            {
                stats = levelResultsData.m_rangedStats;
            }
            
            if(stats.damageByCreatureType.ContainsKey(creatureType))
            {
                damage = stats.damageByCreatureType[creatureType];
            }
        }
        
        return damage;
    }

    /// <summary>
    /// Scores one challenge against a level: the weapon id decides whether the challenge counts and
    /// which tracker to read, the type id picks damage or kills, and the target id the creature
    /// type. A null challenge, or an archetype the player has not equipped, scores 0.
    /// </summary>
    int GetChallengeResult(SessionData.LevelResultsData levelResultsData, CompanyChallenge cc)
    {
        int                                     result = 0;
    
        if (cc!=null)
        {
            bool                                isValid         = false;
            bool                                isWeaponRanged  = false;
            string                              weaponType      = cc.weapon.id;

            switch (weaponType) 
            {
            case ANY_TYPE:
                isValid = true;
                break;
            case RANGED:
                isWeaponRanged = true;
                isValid = true;
                break;
            case MELEE:
                isWeaponRanged = false;
                isValid = true;
                break;
            // Any other weapon id is treated as a wargear archetype: the challenge counts only if
            // an equipped item has exactly that archetype, and the session inventory object must
            // carry a WargearManager.
            default:
                
                WargearManager          wargearManager = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
                for(int index = 0; index < wargearManager.equippedGear.Count; index++)
                {
                    WargearInstance     wargearInstance = wargearManager.equippedGear[index];
                    Wargear             wargear = wargearInstance.desc;
                    if(wargear.archetype==weaponType)
                    {
                        isValid  = true;
                        switch (weaponType) 
                        {
                        // These five archetypes read the ranged tracker; every other matched
                        // archetype reads the melee one.
                        case "boltGun":
                        case "boltPistol":
                        case "combiPlasma":
                        case "plasmaPistol":
                        case "stormBolter":
                            isWeaponRanged = true;
                            break;
                        default:
                            isWeaponRanged = false;
                            break;
                        }
                        // Stops at the first equipped item with that archetype.
                        break;
                    }
                }
                break;
            }
    
            if (isValid)
            {
                // ToUpper makes the type check case-insensitive; any value other than DAMAGECOUNT,
                // including KILLCOUNT and "any", counts kills.
                switch (cc.type.id.ToUpper())
                {
                case DAMAGE_COUNT:
                    result = GetDamageByCreatureType(levelResultsData, cc.target.id, isWeaponRanged);
                    break;
                default:    // kill count as default
                    result = GetKillsByCreatureType(levelResultsData, cc.target.id, isWeaponRanged);
                    break;
                }
    
                // With weapon "any" the first lookup read the melee tracker, so the ranged one is
                // added here. Example: target "Boyz" with 4 melee and 6 ranged kills scores 10. A
                // target of "any" already used the level total, which adding again would count
                // twice.
                if (ANY_TYPE == weaponType && ANY_TYPE != cc.target.id)
                {
                    switch (cc.type.id.ToUpper())
                    {
                    case DAMAGE_COUNT:
                        result += GetDamageByCreatureType(levelResultsData, cc.target.id, !isWeaponRanged);
                        break;
                    default:    // kill count as default
                        result += GetKillsByCreatureType(levelResultsData, cc.target.id, !isWeaponRanged);
                        break;
                    }                                       
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Scores the current daily challenge, gives the score to GuildManager before any server call,
    /// and sends it keyed by the day number.
    /// </summary>
    void UpdateDailyChallengeStat(string guid, SessionData.LevelResultsData levelResultsData, int totalDays)
    {
        CompanyChallenge        cc          = GetDailyChallenge();
        int                     result      = GetChallengeResult(levelResultsData, cc);

        GuildManager.Instance.myDailyContribution = result;
        GuildManager.Instance.CalculateDailyPlaceAndLeaderScore();

        // cc comes from GetDailyChallenge, which is null when no daily challenges were loaded;
        // nothing is sent then. The server key is "name|version".
        if (cc == null)
        {
            return;
        }
        CarnageOnlineManager.FRSInstance._UpdateDailyChallenge(guid, totalDays, cc.name + "|" + m_CompanyChallengeList.version, result, UpdateDailyChallengeCallback);
    }

    /// <summary>
    /// Only a failed or empty response clears m_CheckingChallenge; a successful one leaves every
    /// field unchanged.
    /// </summary>
    void UpdateDailyChallengeCallback(object r, int error)
    {
        if (error!=CarnageOnlineManager.FRSErrorFlags.ERR_NONE || r==null)
        {
            m_CheckingChallenge = false;
            return;
        }
    }

    /// <summary>
    /// Weekly counterpart of UpdateDailyChallengeStat; with no weekly challenge the contribution
    /// becomes 0 and nothing is sent.
    /// </summary>
    void UpdateWeeklyChallengeStat(string guid, SessionData.LevelResultsData levelResultsData, int totalWeeks)
    {
        CompanyChallenge        cc          = GetWeeklyChallenge();
        int                     result      = GetChallengeResult(levelResultsData, cc);

        GuildManager.Instance.myWeeklyContribution = result;
        GuildManager.Instance.CalculateWeeklyPlaceAndLeaderScore();

        if (cc == null)
        {
            return;
        }
        CarnageOnlineManager.FRSInstance._UpdateWeeklyChallenge(guid, totalWeeks, cc.name + "|" + m_CompanyChallengeList.version, result, UpdateWeeklyChallengeCallback);
    }
    
    /// <summary>
    /// Same handling as UpdateDailyChallengeCallback, for weekly updates.
    /// </summary>
    void UpdateWeeklyChallengeCallback(object r, int error)
    {
        if (error!=CarnageOnlineManager.FRSErrorFlags.ERR_NONE || r==null)
        {
            m_CheckingChallenge = false;
            return;
        }
    }

    /// <summary>
    /// Needs a server connection and a guild id; without them both contributions are reset to 0 and
    /// nothing is sent. The lists are rebuilt from the current clock first, so the challenge scored
    /// matches the day and week numbers sent with it.
    /// </summary>
    public void UpdateChallengeStats(SessionData.LevelResultsData  levelResultsData)
    {
		OnlineManager      onlineManager       = Singleton<OnlineManager>.Instance;

        if (onlineManager.ServerConnected())
        {
            if(!String.IsNullOrEmpty(IPlayerData.guildGuid)) //make sure we're in a guild
            {
                TimeSpan                deltaTime               = CurrentTimeSpan();
                int                     totalDays           = System.Convert.ToInt32(deltaTime.TotalDays);
                int                     totalWeeks          = (int) (totalDays / 7);

                BuildShuffledDailyChallenges(totalDays);
                BuildShuffledWeeklyChallenges(totalWeeks);

                UpdateDailyChallengeStat(IPlayerData.guildGuid, levelResultsData, totalDays); 
                UpdateWeeklyChallengeStat(IPlayerData.guildGuid, levelResultsData, totalWeeks); 
            }
            else
            {
                GuildManager.Instance.myDailyContribution     = 0;
                GuildManager.Instance.myWeeklyContribution    = 0;

            }
        }
        else
        {
            GuildManager.Instance.myDailyContribution     = 0;
            GuildManager.Instance.myWeeklyContribution    = 0;
		}
    }
    
    /// <summary>
    /// Seconds until the next multiple of seven days since 1970-01-01 00:00 UTC. Example: 1,000,000
    /// elapsed seconds hold one whole week of 604,800, so 604,800 - 395,200 = 209,600 seconds,
    /// about 2 days 10 hours, remain. Exactly on a boundary it returns a full week, never zero.
    /// </summary>
    public System.TimeSpan GetTimeRemaining()
    {
        int					totalSeconds		= System.Convert.ToInt32(CurrentTimeSpan().TotalSeconds);
        int					weeklySeconds       = 7*24*60*60; // 7 days, 24 Hours, 60 minutes, 60 seconds.
        int					numWeeks            = (int)(totalSeconds/weeklySeconds);

        int					remainingSeconds    = weeklySeconds - (totalSeconds - (numWeeks * weeklySeconds));

        System.TimeSpan		remainingTime       = System.TimeSpan.FromSeconds(remainingSeconds);
        return remainingTime;
    }

    /// <summary>
    /// Catches the saved challenge codes up to the current day; nothing happens while the local day
    /// count is below the day count of the last server time.
    /// </summary>
    void UpdateCurrentChallenges()
    {
        TimeSpan            deltaTime       = CurrentTimeSpan();
        int                 totalDays       = System.Convert.ToInt32(deltaTime.TotalDays);

        TimeSpan            serverTime      = this.m_LastServerUpdateUtc - m_TimeStartUtc;
        int                 serverTotalDays = System.Convert.ToInt32(serverTime.TotalDays);
 
        if (totalDays >= serverTotalDays)
        {
            int                 totalWeeks      = (int) (totalDays / 7);

            int                 localTotalDays  = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.totalDays;
            
            // Catch-up covers at most the last seven days. Example: saved 19710 and today 19723
            // start the loop at 19716, adding day codes 19716 to 19722 and week codes 2816 and
            // 2817.
            if ((totalDays - localTotalDays) > 7)
            {
                localTotalDays = totalDays - 7;
            }

            if (localTotalDays < totalDays)
            {
                BuildShuffledDailyChallenges(totalDays);
                BuildShuffledWeeklyChallenges(totalDays / 7);

                // Stops before today, so today's own day code is not added here; the Contains
                // checks keep each code only once.
                for (; localTotalDays < totalDays; localTotalDays++)
                {
                    if(!Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes.Contains(localTotalDays))
                    {
                        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.dailyChallengeCodes.Add(localTotalDays);
                    }

                    int totalWeek = localTotalDays / 7;
                    if (totalWeek <= totalWeeks  && !Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.weeklyChallengeCodes.Contains(totalWeek))
                    {
                        Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.weeklyChallengeCodes.Add(totalWeek);
                    }
                }
            }

            // After a catch-up this equals today; a saved count already at or past today is
            // written back unchanged.
            Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.totalDays = localTotalDays;
        }
    }

    /// <summary>
    /// Requests a ranking refresh on the next Update that runs online after SetLastLogin.
    /// </summary>
    public static void UpdateChallenges()
    {
        m_UpdateChallengeRanking = true;
    }

    void UpdateDailyChallengeRanking(int totalDays)
    {
        if(!String.IsNullOrEmpty(IPlayerData.guildGuid)) //make sure we're in a guild
        {
            CarnageOnlineManager.FRSInstance._GetDailyChallengePlace(IPlayerData.guildGuid, totalDays, DailyChallengeRankUpdateCallback);
        }
    }

    /// <summary>
    /// Returns on an error or an empty reply; a reply of any type other than Dictionary&lt;string,
    /// object&gt; would throw at the cast below.
    /// </summary>
    void DailyChallengeRankUpdateCallback(object r, int error)
    {
        if (error!=CarnageOnlineManager.FRSErrorFlags.ERR_NONE || r==null)
        {
            return;
        }

        Dictionary<string, object>      resultsDictionary   = (Dictionary<string, object>) r;
        if (resultsDictionary.ContainsKey("guilds"))
        {
            // as yields null when the value is not an array of dictionaries, for example a
            // List<object>.
            Dictionary<string, object>[]    guildList           = resultsDictionary["guilds"] as Dictionary<string, object>[];                
            if (guildList!=null)
            {
            }
        }

        if(resultsDictionary.ContainsKey("guildStats"))
        {
            Dictionary<string, object>[] guildStatsList  = resultsDictionary["guildStats"] as Dictionary<string, object>[];
            if (guildStatsList!=null)
            {
            }
        }
    }

    void UpdateWeeklyChallengeRanking(int totalWeeks)
    {
        if(!String.IsNullOrEmpty(IPlayerData.guildGuid)) //make sure we're in a guild
        {
            CarnageOnlineManager.FRSInstance._GetWeeklyChallengePlace(IPlayerData.guildGuid, totalWeeks, WeeklyChallengeRankUpdateCallback);
        }
    }

    void WeeklyChallengeRankUpdateCallback(object r, int error)
    {
        if (error!=CarnageOnlineManager.FRSErrorFlags.ERR_NONE || r==null)
        {
            return;
        }
        
        Dictionary<string, object>      resultsDictionary   = (Dictionary<string, object>) r;
        if (resultsDictionary.ContainsKey("guilds"))
        {
            Dictionary<string, object>[]    guildList           = resultsDictionary["guilds"] as Dictionary<string, object>[];                
            if (guildList!=null)
            {
            }
        }
        
        if(resultsDictionary.ContainsKey("guildStats"))
        {
            Dictionary<string, object>[] guildStatsList  = resultsDictionary["guildStats"] as Dictionary<string, object>[];
            if (guildStatsList!=null)
            {
            }
        }
    }

    /// <summary>
    /// Runs the catch-up on every call while online after SetLastLogin, and the ranking requests
    /// only while m_UpdateChallengeRanking is set; the ranking day number is the saved count that
    /// UpdateCurrentChallenges has just written.
    /// </summary>
    public void Update()
    {
        if (Singleton<OnlineManager>.Instance.State == OnlineState.ONLINE)
        {
            if(m_lastServerUpdated)
            {
                UpdateCurrentChallenges();

                if(m_UpdateChallengeRanking)
                {
                    int     totalDays  = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.totalDays;
                    int     totalWeeks = (int) (totalDays / 7);
                            
                    UpdateDailyChallengeRanking(totalDays);        
                    UpdateWeeklyChallengeRanking(totalWeeks);

                    m_UpdateChallengeRanking = false;
                }

            }
        }
        else
        {
            // Leaving the ONLINE state drops the server time flag, so catch-up and rankings wait
            // for the next SetLastLogin.
            m_lastServerUpdated = false;
        }
    }
}
