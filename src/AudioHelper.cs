using System.Collections.Generic;
using Rules;

/// <summary>
/// Names of the game's sound effects that depend on game state.
/// </summary>
public static class AudioHelper
{
    public const string KILL_STREAK_SFX_PREFIX = "sfx_kill_streak_";

    /// <summary>
    /// The sound of a combo streak step: steps are numbered from 1 in ascending maxRange, so the
    /// first step reached plays "sfx_kill_streak_1"; a value past every step plays the last one.
    /// </summary>
    public static string GetKillStreakSFX(float comboStreakValue)
    {
        GameTuningData tuning = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
        List<int> ranges = new List<int>();
        foreach (ComboStreakData data in tuning.comboStreakList)
        {
            ranges.Add(data.maxRange);
        }
        ranges.Sort();

        int step = ranges.Count;
        for (int i = 0; i < ranges.Count; i++)
        {
            if (comboStreakValue <= ranges[i])
            {
                step = i + 1;
                break;
            }
        }
        return KILL_STREAK_SFX_PREFIX + step;
    }
}
