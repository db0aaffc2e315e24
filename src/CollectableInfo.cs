using System.Xml.Serialization;

/// <summary>
/// A collectable placed in a scene piece and how many of it there are.
/// </summary>
public class CollectableInfo
{
	[XmlAttribute]
	public string name;

	[XmlAttribute]
	public int numberInLevel;
}
