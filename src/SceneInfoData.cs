using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Scene Info Data (XmlRoot)
/// </summary>
[XmlRoot("sceneInfoData")]
public class sceneInfoData
{
    /// <summary>
    /// SCENE_CHARACTER_FILENAME
    /// </summary>
    public static string SCENE_CHARACTER_FILENAME = "sceneInfoData.xml";

    /// <summary>
    /// Each scene element in the XML becomes one SceneInfo, kept in file order.
    /// </summary>
    [XmlElement("scene")]
    public List<SceneInfo> sceneList = new List<SceneInfo>();
}
