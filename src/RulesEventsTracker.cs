using System.Collections.Generic;

/// <summary>
/// Counts, for this run of the game, how often a rules event has been raised in each scene, e.g.
/// how many times the campaign map was entered.
/// </summary>
public static class RulesEventsTracker
{
    private static Dictionary<string, int> s_eventCounts = new Dictionary<string, int>();

    /// <summary>
    /// Counts one more occurrence of the event in the scene and returns the count, so the first
    /// occurrence gives 1.
    /// </summary>
    public static int GetEventCount(string sceneName, string eventName)
    {
        string key = sceneName + "/" + eventName;
        int count;
        s_eventCounts.TryGetValue(key, out count);
        count++;
        s_eventCounts[key] = count;
        return count;
    }
}
