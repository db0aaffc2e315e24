/*
 * Keeps the player's audio settings, keyed by audio category name, and the hide-controls flag, and
 * loads both from a save dictionary. Each entry stores an enabled flag, the player's volume
 * percentage and the category's controller volume; their product is the volume applied. The
 * SetAudioSetting overloads create or update entries and read the controller volume from
 * AudioController when an entry is new. UpdateAudioControllerVolume pushes the volume of each
 * enabled entry to AudioController.
 */
using System;
using System.Collections.Generic;
using TalviNia;
using UnityEngine;

public class SettingsData : PersistenceManager.IPersistentDataObject
{
	//Audio Mixer Category -> AudioSettingData
	public class AudioSettingData
	{
		public AudioSettingData(bool enabledValue, float volumePercentValue, float controllerVolumeValue)
		{
			enabled = enabledValue;
			volumePercent = volumePercentValue;
			controllerVolume = controllerVolumeValue;
		}
		
		public bool enabled;
		public float volumePercent;
		public float controllerVolume;
		
		public float Volume
		{
			// Example: volumePercent 0.5 with controllerVolume 0.8 gives 0.4.
			get { return volumePercent * controllerVolume; }
		}
	}
	public Dictionary<string, AudioSettingData> audioSettings = new Dictionary<string, AudioSettingData>();
	public bool hideControls = false;
	/// <summary>
	/// Category keys whose controller volume has already been taken. Reset does not clear this set,
	/// so each key is taken only once per instance.
	/// </summary>
	private HashSet<string> capturedCategories = new HashSet<string>();
	
	public void Reset()
	{
		audioSettings.Clear();
	}
	
	/// <summary>
	/// Takes the category's volume as the base on the first call only, then applies the player's scale only
	/// to enabled categories. Disabled ones keep the controller volume.
	/// </summary>
	public void UpdateAudioControllerVolume()
	{
		foreach( KeyValuePair<string, AudioSettingData> pair in audioSettings )
		{
			AudioSettingData data = pair.Value;
			AudioCategory category = AudioController.GetCategory(pair.Key);
			if( category != null )
			{
				// HashSet.Add returns true only for a key not yet in the set, which limits the
				// capture to the first time a key is seen.
				if( capturedCategories.Add(pair.Key) )
				{
					data.controllerVolume = category.Volume;
				}
				
				if( data.enabled )
				{
					category.Volume = data.Volume;
				}
			}
		}		
	}
	
	public void OnLoadPersistentData(object data, int version)
	{
		// data must be a Dictionary<string, object>. Any other type leaves saveData null, and the
		// lookup then throws.
		Dictionary<string, object> saveData = data as Dictionary<string, object>;
		
		object obj;
		if( saveData.TryGetValue("audioSettings", out obj) )
		{
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			foreach( KeyValuePair<string, object> pair in dict )
			{
				Dictionary<string, object> setting = pair.Value as Dictionary<string, object>;
				
				object enabledObj;
				// Missing values default to enabled and a percentage of 1. Loading goes through
				// SetAudioSetting, so an existing entry keeps its controller volume.
				bool enabled = true;
				if( setting.TryGetValue("enabled", out enabledObj) )
				{
					// The cast throws if the stored value is not a bool. Convert.ToSingle accepts
					// any numeric type the loaded data holds.
					enabled = (bool)enabledObj;
				}
					
				object volumeObj;
				float volume = 1;
				if( setting.TryGetValue("volumePercent", out volumeObj) )
				{
					volume = System.Convert.ToSingle(volumeObj);
				}
				
				SetAudioSetting(pair.Key, enabled, volume);
			}
		}
		
		if( saveData.TryGetValue("hideControls", out obj) )
		{
			hideControls = (bool)obj;
		}
	}
	
	private float GetAudioControllerVolume(string categoryName)
	{
		// With no AudioController instance or no such category, the result is 1, so Volume equals
		// volumePercent.
		if( SingletonMonoBehaviour<AudioController>.DoesInstanceExist() )
		{
			AudioCategory category = AudioController.GetCategory(categoryName);
			if( category != null )
			{
				return category.Volume;
			}
		}
		return 1.0f;
	}
	
	public void SetAudioSetting(string key, bool enabled, float volume)
	{
		// An existing entry keeps its controllerVolume; a new entry takes the controller's current
		// volume.
		if( audioSettings.ContainsKey(key) )
		{
			AudioSettingData setting = audioSettings[key];
			setting.enabled = enabled;
			setting.volumePercent = volume;
			audioSettings[key] = setting;
		}
		else
		{
			float controllerVol = GetAudioControllerVolume(key);
			audioSettings.Add(key, new AudioSettingData(enabled, volume, controllerVol));
		}
	}
	
	public void SetAudioSetting(string key, bool enabled)
	{
		if( audioSettings.ContainsKey(key) )
		{
			AudioSettingData setting = audioSettings[key];
			setting.enabled = enabled;
			audioSettings[key] = setting;
		}
		else
		{
			float controllerVol = GetAudioControllerVolume(key);
			audioSettings.Add(key, new AudioSettingData(enabled, 1.0f, controllerVol));
		}
	}
	
	public void SetAudioSetting(string key, float volume)
	{
		if( audioSettings.ContainsKey(key) )
		{
			AudioSettingData setting = audioSettings[key];
			setting.volumePercent = volume;
			audioSettings[key] = setting;
		}
		else
		{
			float controllerVol = GetAudioControllerVolume(key);
			audioSettings.Add(key, new AudioSettingData(true, volume, controllerVol));
		}
	}
	
	public AudioSettingData GetAudioSetting(string key, float defaultVolume)
	{
		// A missing key returns a new entry that is not stored, so changes to it are lost. An
		// existing key returns the stored object itself.
		if( !audioSettings.ContainsKey(key) )
		{
			float controllerVol = GetAudioControllerVolume(key);
			return new AudioSettingData(true, defaultVolume, controllerVol);
		}
		
		return audioSettings[key]; 
	}
	
	public bool ToggleHideControls()
	{
		hideControls = !hideControls;
		return hideControls;
	}
}
