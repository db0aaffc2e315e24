using System.Xml.Serialization;

/// <summary>
/// Base of the per-scene history records kept in XML: which scene, and which scene definition
/// played in it, the record belongs to.
/// </summary>
public class HistoryDataType
{
    [XmlAttribute]
    public string scene;

    [XmlAttribute]
    public string sceneDefinition;
}
