using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using JsonFx.Json;
using TalviNia;

public class CampaignData : TalviNia.PersistenceManager.IPersistentDataObject {
	
	public float versionNumber = 1.0f; // Used for verifying loaded CampaignData

	public int myCampaignProgress = 0;
	public Dictionary<string, int> friendCampaignProgress = new Dictionary<string, int>(System.StringComparer.Ordinal);
	public Dictionary<string, string> progression = new Dictionary<string, string>(System.StringComparer.Ordinal);
	
	public bool dirty = false;

	public Dictionary<string, UInt32> assetBundleVersions = new Dictionary<string, uint>();

	public CampaignData() {
		versionNumber = DataObjectVersions.CampaignDataVersion;
	}

	/// <summary>
	/// Loaded data without a versionNumber key is treated as an old format and rejected with
	/// version -1 so it can be upgraded.
	/// </summary>
	public void OnLoadPersistentData(object data, int version) {
		Dictionary<string, object>dict = data as Dictionary<string, object>;
		if(dict != null) {
			
			// Make sure the versionNumber matches, if not we have saved CampaignData that needs to be upgraded to the latest version and saved again.
			// This also means the loaded data does not match this class structure
			if(dict.ContainsKey("versionNumber") == false) {
				throw new PersistenceManager.OldVersionException(-1f, DataObjectVersions.CampaignDataVersion);
			}
			
			// world progress
			object loadedValue = null;
			// A missing key throws here rather than defaulting; only a stored null falls back to
			// 0.
			myCampaignProgress = ((loadedValue = dict["myCampaignProgress"]) != null) ? System.Convert.ToInt32(loadedValue) : 0;

			// friend progress
			Dictionary<string, object> progressDictionary = dict["friendCampaignProgress"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> kvp in progressDictionary) {
				string key = kvp.Key;
				int value = System.Convert.ToInt32(kvp.Value);
				if(friendCampaignProgress.ContainsKey(key) == false) {
					friendCampaignProgress.Add(key, 0);
				}
				// Loaded friend entries overwrite existing ones but entries not in the data are
				// kept.
				friendCampaignProgress[key] = value;
			}
			
			Dictionary<string, object> progressions = dict["progression"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> kvp in progressions) {
				string key = kvp.Key;
				progression[key] = kvp.Value.ToString();
			}
			
			// The asset bundle versions don't exist in existing campaign data. This funcitonality is new.
			// If they exist lets add them to the table.
			if(dict.ContainsKey("assetBundleVersions")) {
				Dictionary<string, object> assetBundles = dict["assetBundleVersions"] as Dictionary<string, object>;
				foreach(KeyValuePair<string, object> kvp in assetBundles) {
					string key = kvp.Key;
	 				assetBundleVersions[key] = System.Convert.ToUInt32( kvp.Value );
				}
			}

			// Tutorial info is stored in the cloude under the achievement 'k_EAchievements_Tutorial'. Get that info and parse it
			// and ammend the data into the campaign progress that we are loading. Any CampaignData merging will be performed later.
			// NOTE: This shouldn't be used since tutorial is stored in campaign data but kept for backwards compat.
			if(CarnageOnlineManager.FRSInstance.GetTutorialsRawData() != null) {
				StringReader data_reader = new StringReader(CarnageOnlineManager.FRSInstance.GetTutorialsRawData());
				if(data_reader != null) {
					var reader = new JsonReader(data_reader);
					Dictionary<string, object> tutProgression = reader.Deserialize() as Dictionary<string, object>;
					foreach(KeyValuePair<string, object> kvp in tutProgression) {
						string key = kvp.Key;
						progression[key] = kvp.Value.ToString();
					}
				}
			}
		}
	}

	public void SetFriendData(string friendSocialID, int campaignProgress) {
		if(friendSocialID != null && friendSocialID != string.Empty && friendCampaignProgress != null) {
			if(friendCampaignProgress.ContainsKey(friendSocialID) == false) {
				friendCampaignProgress.Add(friendSocialID, 0);
				dirty = true;
			}
			// Only an actual change marks the object dirty, so repeated identical updates do not
			// cause saves.
			if(friendCampaignProgress[friendSocialID] != campaignProgress) {
				friendCampaignProgress[friendSocialID] = campaignProgress;
				dirty = true;
			}
		}
	}
	
	public void SetProgressionValue(string key, string value) {
		progression[key] = value;
		dirty = true; // sets us as dirty so we can get saved
	}
	
	public void SetSceneAssetBundleVersion(string bundle, UInt32 value) {
		assetBundleVersions[bundle] = value;
		dirty = true; // sets us as dirty so we can get saved
	}
	
	public string GetProgressionValue(string key) {
		if(progression.ContainsKey(key) == false) {
			// A missing key reads as an empty string, so callers cannot tell it from a stored
			// empty value.
			return string.Empty;
		}
		return progression[key];
	}
	
	public void AttemptSave() {
		if(dirty == true) {
			// Saves the CampaignData held by GameManager, not necessarily this instance.
			PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath() + "CampaignProgress.dat", Singleton<GameManager>.Instance.SavedData.CampaignData);
			// Saved CampaignProgress, now save the standalone Tutorial version on the cloud.
			StringBuilder sb = new StringBuilder();
			var writer = new JsonWriter(sb);
			// The whole progression map is uploaded as JSON as the tutorial copy read back on
			// load.
			writer.Write(progression);
			CarnageOnlineManager.FRSInstance.SaveTutorials(sb.ToString());
			dirty = false;
		}
	}
	

}
