using System.Xml.Serialization;

/// <summary>
/// An enemy type placed in a scene piece: its rules object name, how many there are and the
/// rules condition (a ConditionList name) under which they spawn, if any.
/// </summary>
public class CharacterStats
{
	[XmlAttribute]
	public string name;

	[XmlAttribute]
	public int numberInLevel;

	[XmlAttribute]
	public string condition;
}
