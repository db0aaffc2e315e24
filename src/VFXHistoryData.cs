/*
 * Holds per-effect pooling numbers read from XML, with one vfx element per entry, keyed by its
 * name attribute.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

public class VFXHistoryData : HistoryDataType
{
	public class VFXDataEntry
	{		
		[XmlAttribute]
		public string name;		
		public int maxToSpawn;		
		public int maxOnScreenAtATime;
		public int numBuffered;				
	}

	[XmlElement("vfx")]
	public List<VFXDataEntry> vfxList = new List<VFXDataEntry>();
}
