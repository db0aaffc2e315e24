/*
 * Describes per-device rendering settings for XmlSerializer: a devices root holds device_stat
 * elements, each read into a DeviceStats. Fields absent from the XML keep their initializer
 * values.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

#region DeviceStats
namespace TalviNia
{
    public class DeviceStats
    {
        [XmlAttribute]
        public string name = "none";
        [XmlAttribute]
        public string gpu = "none";
        [XmlAttribute]
        public string device = "none";
        [XmlAttribute]
        public string platform = "none";

        /// <summary>
        /// This and the fields below have no XmlAttribute, so they are written as child elements.
        /// </summary>
        public string quality = "Good";
        public int pixelFillrate;
        public int polygonsPerSecond;

        public float textureResolution = 1.0f;
        public float uiAtlasResolution = 1.0f;
        public float characterTextureAtlasResolution = 1.0f;
        public float shadowResolution = 1.0f;
        public int antiAliasing;
        public bool terrainShadowReceivers = false;
        public bool terrainShadowCasters = false;
        public bool shadowProjectors = false;
        public bool postProcessing = false;
        public bool shadowsEnabled = true;

        /// <summary>
        /// XmlSerializer writes enum values by member name, so renaming a member breaks existing
        /// XML.
        /// </summary>
        public enum VFXQuality
        {
            off,
            low,
            high,
            ultra
        }

        public VFXQuality vfxQuality = VFXQuality.low;

    }
}
#endregion

#region devices
namespace TalviNia
{
    [XmlRoot("devices")]
    public class devices
    {
        /// <summary>
        /// Entries sit directly under the root, with no wrapper element around the list.
        /// </summary>
        [XmlElement("device_stat")]
        public List<DeviceStats> device_stats = new List<DeviceStats>();
    }
}
#endregion
