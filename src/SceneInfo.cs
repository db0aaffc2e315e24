using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// What one scene piece holds, as sceneInfoData.xml lists it: its length, the enemies placed in it
/// and what they are worth, and its collectables. Used to estimate best mission times and scores
/// and to count enemies.
/// </summary>
public class SceneInfo
{
	public class CharacterList
	{
		[XmlElement("character")]
		public List<CharacterStats> characterList = new List<CharacterStats>();
	}

	public class CollectableList
	{
		[XmlElement("collectable")]
		public List<CollectableInfo> collectables = new List<CollectableInfo>();
	}

	[XmlAttribute]
	public string name;

	[XmlAttribute]
	public float totalDistance;

	[XmlAttribute]
	public float characterValue;

	public CharacterList characterList = new CharacterList();

	public CollectableList collectableList = new CollectableList();
}
