using UnityEngine;

/// <summary>
/// Utility grouping class to house the current version numbers of each data object.
/// </summary>
public class DataObjectVersions
{
    /// <summary>
    /// Master Data file version
    /// </summary>
    public static readonly float MasterLocalDataVersion = 3.0f;

    /// <summary>
    /// Master Data client file version. Should never need to change, so setting to -1.
    /// </summary>
    public static readonly float MasterLocalClientVersion = -1;

    /// <summary>
    /// Level Event Data file version
    /// </summary>
    public static readonly float LevelEventDataVersion = 5.0f;

    /// <summary>
    /// Level Result Stats data file version
    /// </summary>
    public static readonly float LevelResultStatsVersion = 5.0f;

    /// <summary>
    /// Player data file version
    /// </summary>
    public static readonly float PlayerDataVersion = 8.3f;

    /// <summary>
    /// Ghost data file version
    /// </summary>
    public static readonly float GhostDataVersion = 6.0f;
    
    /// <summary>
    /// Campaign data file version
    /// </summary>
    public static readonly float CampaignDataVersion = 1.0f;

    /// <summary>
    /// Event data file version
    /// </summary>
    public static readonly float EventDataVersion = 1.0f;

    /// <summary>
    /// Achievement data file version.
    /// </summary>
    public static readonly float AchievementDataVersion = 1.0f;

    /// <summary>
    /// Fireteam data file version
    /// </summary>
    public static readonly float FireteamDataVersion = 1.0f;
}
