/*
 * Describes one supply cache: its tier, the character level at which it was obtained, and whether
 * it came from a mission. Open turns the cache into items in the persistent player data and saves.
 * The other members map a tier to its localized name and a store Wargear name to a tier.
 */
using UnityEngine;
using TalviNia;

public class SupplyCache
{
    /// <summary>
    /// The ordinal values matter elsewhere: mission is 0, and crude through master are 1 to 5.
    /// </summary>
    public enum SupplyCacheType { mission, crude, superior, rare, epic, master }
    public SupplyCacheType m_CacheType;
    public int m_CharacterLevelWhenCacheIsObtained;
    public bool m_IsSupplyCacheFromMission;

    public SupplyCache(SupplyCacheType newCacheType, int charLevel, bool isFromMission)
    {
        m_CacheType = newCacheType;
        m_CharacterLevelWhenCacheIsObtained = charLevel;
        m_IsSupplyCacheFromMission = isFromMission;
    }

    private SupplyCache()
    {
    }

    /// <summary>
    /// A mission cache generates store items without requiring unlocks and sets the static
    /// isMissionCacheOpen flag. Any other cache generates items using the level stored at creation,
    /// then removes a supply cache from the player data. Both paths save the player data and the
    /// game.
    /// </summary>
    public void Open()
    {
        if (m_IsSupplyCacheFromMission)
        {
            // Weapon does not need to be unlocked for mission cache items
            PlayerData persistentPlayerData = GameManager.Instance.SavedData.PersistentPlayerData;
            persistentPlayerData.GenerateStoreItems(persistentPlayerData.currentCharacterName, (SupplyCacheType)m_CacheType, false);
            IPlayerData.isMissionCacheOpen = true;
        }
        else
        {
            // Weapon needs to be unlocked
            PlayerData persistentPlayerData = GameManager.Instance.SavedData.PersistentPlayerData;
            persistentPlayerData.GenerateSupplyCacheItems(persistentPlayerData.currentCharacterName, (SupplyCacheType)m_CacheType, m_CharacterLevelWhenCacheIsObtained);
            persistentPlayerData.RemoveSupplyCache();
        }
        
        GameManager.Instance.SavedData.SavePlayerData(false);
        GameManager.Instance.Save();
    }

    public string GetSupplyCacheName()
    {
        string name = string.Empty;
        switch (m_CacheType)
        {
            case SupplyCacheType.mission:
                name = LocManager.Instance.GetLocString("mission_supply_cache_id");
                break;
            case SupplyCacheType.crude:
                name = LocManager.Instance.GetLocString("crude_supply_cache_id");
                break;
            case SupplyCacheType.superior:
                name = LocManager.Instance.GetLocString("superior_supply_cache_id");
                break;
            case SupplyCacheType.rare:
                name = LocManager.Instance.GetLocString("rare_supply_cache_id");
                break;
            case SupplyCacheType.epic:
                name = LocManager.Instance.GetLocString("epic_supply_cache_id");
                break;
            case SupplyCacheType.master:
                name = LocManager.Instance.GetLocString("master_supply_cache_id");
                break;
            // Reached only by values outside the enum, such as an int like 7 cast to the type.
            // That case returns a fixed, unlocalized text.
            default:
                name = "Supply Cache Type Error";
        	    break;
        }
        return name;
    }

    /// <summary>
    /// Matching is exact and case-sensitive. "crudeSupplyCache" and any unrecognized name both give
    /// crude, and this method never returns mission.
    /// </summary>
    public static SupplyCacheType GetCacheTypeByWargearName(string wargearName)
    {
        SupplyCacheType type = SupplyCacheType.crude;

        switch (wargearName)
        {
            case "superiorSupplyCache":
                type = SupplyCacheType.superior;
        	    break;
            case "rareSupplyCache":
                type = SupplyCacheType.rare;
                break;
            case "epicSupplyCache":
                type = SupplyCacheType.epic;
                break;
            case "masterSupplyCache":
                type = SupplyCacheType.master;
                break;
            case "crudeSupplyCache":
            default:
                break;
        }

        return type;
    }
}
