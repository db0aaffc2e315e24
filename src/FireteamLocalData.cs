/*
 * Keeps fireteam mission scores by name and the ids of collected missions, and restores both from
 * a loaded persistence dictionary. Data containing "versionNumber" is read, other dictionaries
 * throw OldVersionException, and data that is not a dictionary is ignored.
 */
using UnityEngine;
using System.Collections.Generic;

using static TalviNia.PersistenceManager;

public class FireteamLocalData : IPersistentDataObject
{
	public  float									versionNumber				= 1.0f;
    /// <summary>
    /// Ordinal comparer: names match only when their characters are identical, case included.
    /// </summary>
    public  Dictionary<string, int>                 createdMissionScores        = new Dictionary<string, int>(System.StringComparer.Ordinal);
    /// <summary>
    /// The FMIDs of the missions whose results this player collected; the server keeps no record of it.
    /// </summary>
    public  List<int>                               collectedMissions           = new List<int>();

    public void OnLoadPersistentData(object data, int version)
    {
        Dictionary<string, object> responseHash = data as Dictionary<string, object>;

        if (null != responseHash)
        {           
            if (responseHash.ContainsKey("versionNumber"))
	        {
		        // With versionNumber present, createdMissionScores must be present too; each
		        // loaded entry overwrites any score already held under the same name.
		        Dictionary<string, object>	scoreData	= responseHash["createdMissionScores"] as Dictionary<string, object>;
		        foreach (KeyValuePair<string, object> item in scoreData)
		        {
                    string  challengeName = item.Key;                        
                    int score = System.Convert.ToInt32(item.Value);

                    if (!createdMissionScores.ContainsKey(challengeName))
                    {
                        createdMissionScores.Add(challengeName, 0);
                    }

                    createdMissionScores[challengeName] = score;
		        }
		        // as int[] gives null for any other array or list type, which leaves
		        // collectedMissions as it was; otherwise the ids are appended to those already
		        // held.
		        int[] collected = responseHash.ContainsKey("collectedMissions") ? responseHash["collectedMissions"] as int[] : null;
		        if (collected != null)
		        {
		            collectedMissions.AddRange(collected);
		        }
	        }
	        else
	        {
		        throw new OldVersionException(-1.0f, DataObjectVersions.FireteamDataVersion);
	        }       
        }
	}
}
