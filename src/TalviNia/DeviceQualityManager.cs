using UnityEngine;
using Rules;

namespace TalviNia
{
	/// <summary>
	/// Picks this device's quality settings from Data/devices: the entry whose device matches the
	/// device model, else the entry named "default", else the DeviceStats defaults.
	/// </summary>
	public class DeviceQualityManager : Singleton<DeviceQualityManager>
	{
		public const string DEVICES_FILE = "Data/devices";
		public const string DEFAULT_DEVICE = "default";

		public DeviceStats currentDeviceStats;

		public override void Awake()
		{
			base.Awake();
			devices deviceList = XMLReader.ReadXmlFile<devices>(DEVICES_FILE);
			DeviceStats fallback = null;
			foreach (DeviceStats stats in deviceList.device_stats)
			{
				if (stats.device == SystemInfo.deviceModel)
				{
					currentDeviceStats = stats;
				}
				else if (stats.name == DEFAULT_DEVICE)
				{
					fallback = stats;
				}
			}
			if (currentDeviceStats == null)
			{
				currentDeviceStats = fallback ?? new DeviceStats();
			}
		}

		public DeviceStats.VFXQuality VFXQualityLevel()
		{
			return currentDeviceStats.vfxQuality;
		}

		public bool ShadowsEnabled()
		{
			return currentDeviceStats.shadowsEnabled;
		}

		/// <summary>
		/// How many times smaller character atlases are made: 0.5 resolution gives 2.
		/// </summary>
		public int CharacterAtlasScaleFactor()
		{
			return Mathf.Max(1, Mathf.RoundToInt(1.0f / currentDeviceStats.characterTextureAtlasResolution));
		}
	}
}
