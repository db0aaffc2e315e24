using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A campaign map node: its missions, what entering costs and which map it is on.
	/// </summary>
	public class Node : RuleObject
	{
		public List<Mission> missionList = new List<Mission>();
		public KeyValueData costs = new KeyValueData();
		public string map;
		public int state;
		public bool hideWhenUnavailable;
		public LocString locName;
	}
}
