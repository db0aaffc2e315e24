using System;
using System.Collections.Generic;
using TalviNia;

/// <summary>
/// The master save record. Its file is written on every start; a missing file, or one of another
/// version, means there is no usable player, and SavedData clears the other saves.
/// </summary>
public class MasterLocalData : PersistenceManager.IPersistentDataObject
{
	public float versionNumber = DataObjectVersions.MasterLocalDataVersion;
	public float clientVersion = DataObjectVersions.MasterLocalClientVersion;

	public void OnLoadPersistentData(object data, int version)
	{
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		if (dict == null || !dict.ContainsKey("versionNumber"))
		{
			throw new PersistenceManager.OldVersionException(-1f, DataObjectVersions.MasterLocalDataVersion);
		}
		float loadedVersion = Convert.ToSingle(dict["versionNumber"]);
		if (loadedVersion != DataObjectVersions.MasterLocalDataVersion)
		{
			throw new PersistenceManager.OldVersionException(loadedVersion, DataObjectVersions.MasterLocalDataVersion);
		}
		clientVersion = Convert.ToSingle(dict["clientVersion"]);
	}
}
